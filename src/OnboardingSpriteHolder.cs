/*
 * Holds onboarding hint sprites assigned in the inspector, with no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;
public class OnboardingSpriteHolder : MonoBehaviour {
    public Sprite Controls;
    public Sprite LBM;
    public Sprite RBM;
	public Sprite Whistle;
	public Sprite ThumbsUp;
    public Sprite Workbench;
    public Sprite Furnace;
    public Sprite Crafting;
	// Use this for initialization
	void Start () {
	
	}
	
}
