/*
 * Displays one InventoryItem as a button with an icon or name, a count and a durability bar, and
 * builds a tooltip when hovered. Grids call SetItem or UpdateDisplay to redraw, EnableSlot or
 * DisableSlot to toggle clicking, and Highlight or Unhighlight to animate size and opacity. A
 * click clears selection and tooltip, resets the count of locked catalogue items and passes the
 * item to the local player's inventory.
 */
using System;
using jalbevik.creatures.items;
using jalbevik.creatures.lifeblock;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace jalbevik.creatures.client.ui
{
	public class InventorySlot : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public Button thisButton;

		public Text instancesText;
		public Text nameText;
		public Image iconImage;
		
		public Slider durability;
		
		private RectTransform rectTransform;
		
		private InventoryItem item;
		public InventoryItem Item
		{
			get
			{
				return item;
			}
		}
		
		public void SetItem(InventoryItem item)
		{
			this.item = item;
			UpdateDisplay();
		}

		private void Awake()
		{
			thisButton.onClick.AddListener(ButtonClicked);
			rectTransform = (RectTransform)this.gameObject.transform;
        }
		
		private void Deselect()
		{
			EventSystem.current.SetSelectedGameObject(null);
			
			App.UI.ToolTip.SetVisible(false);
		}
		
		public void OnPointerEnter(PointerEventData ped)
		{
            // Hover reacts only while the icon accepts raycasts; id 0 is the empty item and gets
            // no tooltip.
            if (iconImage.raycastTarget)
			{
				var itemDef = item.ItemDefinition();

				if (itemDef.id != ItemManager.ItemId_None) 
				{
					var infoTextList = new List<string>();

					if (itemDef.logicType == ItemLogicType.LifeBlock)
					{
						var lifeblockData = App.GameData.LifeBlockFactory.GetLifeBlockDataAssociatedWithItem(itemDef.id);
						
						infoTextList.Add("Hit Points: " + lifeblockData.HitPoints);
						infoTextList.Add("Movement Speed: " + lifeblockData.GroundSpeed);
						infoTextList.Add("Diet Tendency: " + lifeblockData.DietType);
						
						if (lifeblockData.AttackPoints > 0)
						{
							infoTextList.Add("Attack Rating: " + lifeblockData.AttackPoints);
						}
						
						if (lifeblockData.CanSee) 
						{
							infoTextList.Add("Ability: Sight");
						}
						
						if (lifeblockData.IsMouth)
						{
							infoTextList.Add("Ability: Eating");
						}
					}

					if (itemDef.logicType == ItemLogicType.Food)
					{
						infoTextList.Add("Nutritional Value: " + itemDef.hungerRestored);
					}
					
					// One line per component. Example: itemInstances 2 with valid ids named Stick
					// and Stone gives "2 Sticks or Stones", since s follows every name when the
					// count is not 1.
					if (item.crafting)
					{
						infoTextList.Add ("Recipe:");
						
						for (var i = 0; i < itemDef.recipeDefinition.recipeComponents.Count; i++)
						{
							var itemRecipe = itemDef.recipeDefinition.recipeComponents[i];
							var ingredientDefinitions = new List<ItemDefinition>();
							
							for (var f = 0; f < itemRecipe.validItemIds.Count; f++)
							{
								ingredientDefinitions.Add (App.GameData.ItemManager.GetItemById (itemRecipe.validItemIds[f]));
							}
							
							var infoText = new StringBuilder();
							infoText.Append (itemRecipe.itemInstances);
							infoText.Append (" ");
							
							for (var n = 0; n < ingredientDefinitions.Count; n++)
							{
								infoText.Append(ingredientDefinitions[n].itemName);
								
								if (itemRecipe.itemInstances != 1) 
								{
									infoText.Append('s');
								}
								
								if (n + 1 < ingredientDefinitions.Count) 
								{
									infoText.Append(" or ");
								}
							}
							
							// A component with no valid ids would leave only the count, so it adds
							// no line.
							if (ingredientDefinitions.Count > 0)
							{
								infoTextList.Add(infoText.ToString());
							}
						}
						
						if (itemDef.recipeDefinition.requiredCraftingStructure == ItemRecipeDefinition.RequiredCraftingStructure.Stove)
						{
							infoTextList.Add("Requires furnace or campfire");
						}
						else if (itemDef.recipeDefinition.requiredCraftingStructure == ItemRecipeDefinition.RequiredCraftingStructure.Workbench)
						{
							infoTextList.Add("Requires workbench");
						}
					}

					App.UI.ToolTip.SetToolTip(itemDef.iconImage, itemDef.itemName, AddSpaces(itemDef.inventoryFilter.ToString()), infoTextList.ToArray());
					App.UI.ToolTip.SetVisible(true);
				}
			}
		}

		/// <summary>
		/// Puts a space before each capital not already after a space, e.g. CreatureWearable
		/// becomes Creature Wearable; it reads text[0], so the input must not be empty.
		/// </summary>
		private string AddSpaces(string text)
		{
			var newStr = new StringBuilder(text.Length * 2);
			newStr.Append(text[0]);
			
			for (var i = 1; i < text.Length; i++) 
			{
				if (char.IsUpper(text[i]) && text[i - 1] != ' ')
				{
					newStr.Append(' ');
				}
				
				newStr.Append(text[i]);
			}
			
			return newStr.ToString();
		}
		
		public void OnPointerExit(PointerEventData ped)
		{
			if (iconImage.raycastTarget)
			{
				Deselect ();
				var itemDef = item.ItemDefinition();
			}
		}
		
		public void EnableSlot()
		{
			thisButton.interactable = true;
			iconImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		
		public void DisableSlot()
		{
			thisButton.interactable = false;
			// Half-alpha icons mark slots that are visible but unclickable, as CraftingGrid uses
			// for partly craftable items.
			iconImage.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		}
		
		public void ButtonClicked()
		{
			Deselect();
			
			// Locked items are crafting-grid catalogue entries: a crafting slot sends 0, otherwise
			// the recipe yield; in Creative, LeftShift raises it to the stack limit.
			if (item.itemLocked) 
			{
				if (item.crafting) 
				{
					item.Instances = 0;
				}
                else 
                {
					item.Instances = item.ItemDefinition().recipeDefinition.recipeYield;
		        }
				
				if (Input.GetKey(KeyCode.LeftShift) && App.GameplayMode == App.GameplayType.Creative)
				{
					item.Instances = item.ItemDefinition().stackLimit;
				}
			}
			
			App.LocalPlayer.inventory.SwitchItems(item);
		}

		public void UpdateDisplay()
		{
			var itemDef = item.ItemDefinition();

			// The slider appears only for degrading items, ranging up to the definition's
			// durability with the item's durability as value.
			durability.gameObject.SetActive(itemDef.degrades);
			
			durability.maxValue = item.ItemDefinition().durability;
			
			// A count of 1 shows no number, 0 or below clears the slot, and without an icon the
			// item name stands in.
			if (item.Instances > 0) 
			{
				if (item.Instances == 1)
				{
					instancesText.text = string.Empty;
				}
				else
				{
					instancesText.text = item.Instances.ToString();
				}
				
				if (itemDef.iconImage != null) 
				{
					iconImage.enabled = true;
					iconImage.sprite = itemDef.iconImage;

					nameText.text = string.Empty;
				} 
				else 
                {
					nameText.text = itemDef.itemName;
					iconImage.enabled = false;
				}
				
							
			}
			else 
			{
				instancesText.text = string.Empty;
				nameText.text = string.Empty;
				iconImage.enabled = false;
			}
			
			durability.value = item.Durability;
		}

		private System.Collections.IEnumerator animationRoutine;

		/// <summary>
		/// Each frame moves the current size a growing fraction toward the target, then snaps
		/// exactly after 0.5 s.
		/// </summary>
		private IEnumerator Animation(Vector2 scale)
		{
			float t = 0.0f;
			const float length = 0.5f;
			
			while (t < length)
			{
				rectTransform.SetSize(Vector2.Lerp(rectTransform.GetSize(), scale, t / length));
				
				t += Time.deltaTime;
				
				yield return null;
			}
			
			rectTransform.SetSize(scale); // in case our interpolation doesn't complete
		}
		
		public void Highlight ()
		{
			// Stopping the running resize keeps Highlight and Unhighlight from fighting; the
			// last-sibling move draws the enlarged slot over its neighbours.
			if (animationRoutine != null)
			{
				StopCoroutine(animationRoutine);
			}
			
			animationRoutine = Animation(new Vector2(74.0f, 74.0f));
			
			StartCoroutine(animationRoutine);
			transform.SetAsLastSibling();
			
			// make fully opaque
			UpdateAlpha(1.0f);
		}

		public void Unhighlight ()
		{
			if (animationRoutine != null)
			{
				StopCoroutine(animationRoutine);
			}

			animationRoutine = Animation(new Vector2(64.0f, 64.0f));
			
			StartCoroutine(animationRoutine);

			// make semi-transparent
			UpdateAlpha(0.745098039f);
		}
		
		private void UpdateAlpha(float a)
		{
			// ColorBlock is a struct, so the copy must be assigned back; disabled slots get the
			// same alpha as normal ones.
			var colors = thisButton.colors;
			
			var buttonColor = colors.normalColor;
			var disabledColor = colors.disabledColor;
			disabledColor.a = buttonColor.a = a;
			
			colors.normalColor = buttonColor;
			colors.disabledColor = disabledColor;

			thisButton.colors = colors;
		}
	}
}
