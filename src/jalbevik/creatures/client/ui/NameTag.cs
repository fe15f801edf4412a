/*
 * Screen-space name label that follows an entity. CreateNameTag creates the prefab under the
 * in-game HUD and binds the entity. Each FixedUpdate refreshes the name, fades the tag by its
 * distance from the local player and places it two units above the entity on screen. The tag
 * destroys itself once the entity is gone.
 */
using UnityEngine;
using UnityEngine.UI;

using jalbevik.creatures.entity;

namespace jalbevik.creatures.client.ui
{
	public class NameTag : MonoBehaviour
	{
		IEntity entity;
		public Text nameText;
		RectTransform rectTransform;
		public CanvasGroup canvasGroup;

		float solidDistance = 55;

		int FadeStart = 10;
		int FadeDist = 5;
		int FadeEnd = 15;


		public static NameTag CreateNameTag(IEntity entity)
		{
			GameObject go = (GameObject)GameObject.Instantiate(App.UI.NameTagPrefab);
			RectTransform rect = (RectTransform)go.transform;
			rect.SetParent(App.UI.InGameHUD.transform);
			NameTag nameTag = go.GetComponent<NameTag>();
			nameTag.Setup(entity);

			return nameTag;
		}

		void Awake()
		{
			rectTransform = gameObject.transform as RectTransform;
		}

		void Setup(IEntity entity)
		{
			nameText.text = name;
			this.entity = entity;
		}

		void FixedUpdate()
		{
			if (ObjectUtility.IsNullOrDestroyed(entity))
			{
				DestroyImmediate(gameObject);
				return;
			}

			nameText.text = entity.Name;

			float distance = Vector3.Distance(App.LocalPlayer.transform.position, entity.transform.position);
			float fade = 0;


			// Fades linearly between 10 and 15 units: at 12.5, fade is 1 - 2.5 / 5 = 0.5. At 10 or
			// closer it is 1, and at 15 or farther it is 0.
			if (distance > FadeStart && distance < FadeEnd)
				fade = 1-((distance - FadeStart) / (FadeDist));
			if(distance >= FadeEnd)
				fade = 0;
			
			if(distance <= FadeStart)
				fade = 1;

			canvasGroup.alpha = fade;

			Vector2 pos = RectTransformUtility.WorldToScreenPoint(Camera.main,entity.transform.position + Vector3.up * 2);
			rectTransform.position = pos;
		}
	}
}
