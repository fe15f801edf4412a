/*
 * Drives the health and energy bars from an attribute system. Attach subscribes to both
 * attributes' change events and seeds the sliders; after that, each change moves its slider and
 * may briefly enlarge the matching icon. A bump shrinks the icon from nearly double size back to
 * its starting size, and a new bump cancels the previous one for that icon. In Creative mode the
 * energy bar and icon are hidden.
 */
using System.Collections;
using jalbevik.creatures.client;
using jalbevik.creatures.entity;
using UnityEngine;
using UnityEngine.UI;

namespace jalbevik.creatures.client.ui
{
	public class HUD : UIWindow
	{
		public Slider healthSlider;
		public Slider hungerSlider;
		public Image HealthImage;
		public Image HungerImage;

		private float lastHealthValue;
		private float lastHungerValue;

		private Vector2 imageStartSize;
		private IEnumerator BumpHealthImageRoutine;
		private IEnumerator BumpHungerImageRoutine;
		public HUD()
		{
		}
		protected void Awake()
		{
			base.Awake();
			// Both icons are bumped relative to this size, so the energy icon ends each bump at
			// the health icon's starting size.
			imageStartSize = (HealthImage.transform as RectTransform).GetSize();
		}

		public void Attach(AttributeSystem attributeSystem)
		{
			Attribute health = attributeSystem.GetAttribute(AttributeSystem.AttributeType.Health);
			health.AttributeChanged += HealthChanged;
			Attribute hunger = attributeSystem.GetAttribute(AttributeSystem.AttributeType.Energy);
			hunger.AttributeChanged += EnergyChanged;
			
			healthSlider.value = attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Health);
			hungerSlider.value = attributeSystem.GetNormalizedValue(AttributeSystem.AttributeType.Energy);

			GameplayModeChanged();

			lastHealthValue = healthSlider.value;
			lastHungerValue = hungerSlider.value;
		}

		public void GameplayModeChanged()
		{
			hungerSlider.gameObject.SetActive(App.GameplayMode != App.GameplayType.Creative);
			HungerImage.gameObject.SetActive(App.GameplayMode != App.GameplayType.Creative);
		}

		private void HealthChanged(float value, float normalized)
		{
			healthSlider.value = normalized;
			// Bumps only when health falls, while the energy handler bumps on a rise instead.
			if (lastHealthValue > normalized)
			{
				BumpHealthImage();
			}
			lastHealthValue = normalized;
		}

		private void EnergyChanged(float value, float normalized)
		{
			hungerSlider.value = normalized;
			if (lastHungerValue < normalized)
			{
				BumpHungerImage();
			}
			lastHungerValue = normalized;
		}

		private void BumpHealthImage()
		{
			if (BumpHealthImageRoutine != null)
				StopCoroutine(BumpHealthImageRoutine);
			BumpHealthImageRoutine = BumpImage_CR(HealthImage);
			// A HUD that is inactive in the hierarchy keeps the routine but never starts it, so no
			// bump plays while it is hidden.
			if (gameObject.activeInHierarchy)
				StartCoroutine(BumpHealthImageRoutine);
		}

		private void BumpHungerImage()
		{
			if (BumpHungerImageRoutine != null)
				StopCoroutine(BumpHungerImageRoutine);
			BumpHungerImageRoutine = BumpImage_CR(HungerImage);
			if (gameObject.activeInHierarchy)
				StartCoroutine(BumpHungerImageRoutine);	
		}

		private IEnumerator BumpImage_CR(Image image)
		{
			float bumpTime = 1;
			RectTransform t = image.transform as RectTransform;
			Vector2 sSize = imageStartSize;
			while (bumpTime > 0)
			{
				// Forty fixed steps: the first sets 1.975 times the start size and the last about
				// 1.0 times. At Unity's default 0.02 s fixed step, this takes about 0.8 s.
				bumpTime -= 0.025f;

				t.SetSize(sSize * (1.0f + bumpTime));
				yield return new WaitForFixedUpdate();
			}
		}
	}
}
