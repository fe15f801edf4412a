/*
 * Tooltip that follows the mouse, showing an icon, a name, a type and a list of attribute rows.
 * SetToolTip destroys the previous rows before adding new ones, and AddAttributePanel creates one
 * prefab row per attribute and tracks it for that cleanup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class ToolTip : MonoBehaviour
	{
		RectTransform rectTransform;

		public Image image;
		public Text itemName;
		public Text itemType;

		public GameObject attributePanelPrefab;

		System.Collections.Generic.List<GameObject> attributeList;
		
		void Awake()
		{
			rectTransform = gameObject.transform as RectTransform;
			attributeList = new System.Collections.Generic.List<GameObject> ();
		}

		public void SetToolTip (Sprite sprite, string title, string type, string[] attributes = null)
		{
			//Destroy previous attributes and clear the list
			for (int i = 0; i < attributeList.Count; i++) 
			{
				Destroy (attributeList [i].gameObject);
			}
			attributeList.Clear ();

			image.sprite = sprite;
			itemName.text = title;
			itemType.text = type;

			//create aditional attributes if any
			if (attributes != null) {

				for (int i = 0; i < attributes.Length; i++) {
					AddAttributePanel (attributes[i]);
				}
			}
		}

		public void AddAttributePanel (string text)
		{
			GameObject go = (GameObject)Instantiate (attributePanelPrefab);
			RectTransform rect = (RectTransform)go.transform;
			// Passing false keeps the prefab's local layout instead of keeping its world position.
			rect.SetParent (transform, false);

			Text textValue = go.GetComponentInChildren<Text> (true);
			textValue.text = text;

			attributeList.Add (go);
		}

		public void SetVisible(bool visible)
		{
			// Placed 125 units times the UI scale factor to the right of the cursor; for example,
			// 250 pixels at a factor of 2.
			rectTransform.position = Input.mousePosition + Vector3.right * 125f * App.UI.ScaleFactor;
			gameObject.SetActive(visible);
		}

		void FixedUpdate()
		{
			// Repositioned every fixed step, so it tracks the mouse while visible.
			rectTransform.position = Input.mousePosition + Vector3.right * 125f * App.UI.ScaleFactor;
		}
	}
}
