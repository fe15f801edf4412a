/*
 * Manages one harvestable fruit on a life block that belongs either to a creature tree or to a
 * breakable entity. On attachment the server chooses the starting state, while a client asks the
 * server for it once the local player exists. Harvesting and regrowth change availability through
 * NetworkFruitAvailable RPCs, and the fruit is registered with App.FruitSpawner while it waits to
 * regrow. CheckForRespawn counts timeToSpawn down to zero. SetFruitAvailable applies a state
 * locally, showing or hiding the fruit and its tutorial trigger.
 */
using UnityEngine;

using jalbevik.creatures.entity;

using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

namespace jalbevik.creatures.lifeblock
{
public class FruitInteraction : LifeBlockHelper, IInteraction
{
	public int itemId;
	public GameObject fruitGameObject;

	private GameObject tutorialDisplay;

	private Creature creature;

	public bool FruitAvailable { get { return fruitAvailable; } }
	private bool fruitAvailable;

	public float spawnRate;
	public float timeToSpawn;
	private float lastTick;

	public void CheckForRespawn()
	{
		// Subtracts the time since the previous call, so the countdown holds however often this
		// runs. lastTick is reset by SetSpawnTime, so the first call measures from the start of
		// the timer.
		float time = Time.time - lastTick;
		timeToSpawn -= time;
		lastTick = Time.time;

		if (timeToSpawn <= 0)
		{
			// Unregisters before broadcasting, so an expired timer is not counted down again.
			App.FruitSpawner.RemoveFruit(this);

			NetworkFruitAvailable(true);
		}
	}

	public override void OnCreatureAttachment(Creature creature)
	{
		this.creature = creature;

		if (BeardedManStudios.Network.Networking.PrimarySocket.IsServer)
		{
			// Fruit within 50 units of the onboarding start position always starts available;
			// elsewhere about 90% start empty with a respawn timer.
			if ((App.Onboarding.StartPosition - transform.position).magnitude < 50.0f)
			{
				SetFruitAvailable(true);
			}
			else if (Random.value > 0.1f)
			{
				SetFruitAvailable(false);
				SetSpawnTime();

				App.FruitSpawner.AddFruit(this);
			}
			else
			{
				SetFruitAvailable(true);
			}
		}
		else
		{
			// Waits for the local player because the request carries App.LocalPlayer.NetworkedId.
			StartCoroutine(UnityUtils.WaitForLocalPlayerToInstantiate(() =>
			{
				var chunk = GetComponentInParent<ChunkController>();

				// A set creature means a tree life block; otherwise the fruit belongs to a
				// breakable entity.
				if (this.creature != null)
				{
					App.GlobalRPC.RequestTreeFruitStatus(chunk, creature.treeIndex, lifeblock.Model.index, App.LocalPlayer.NetworkedId);
				}
				else
				{
					App.GlobalRPC.RequestBreakableFruitStatus(chunk, GetComponentInParent<BreakableEntityController>().index, App.LocalPlayer.NetworkedId);
				}
			}));
		}
	}

	public void SetTutorialMode(bool state = true)
	{
		if (state == true)
		{
			App.Onboarding.CreateTrigger(gameObject, client.OnboardingHelperDisplay.TrackingType.FOOD);
		}
		else
		{
			if (GetComponentInChildren<client.OnboardingHelperTutorialTrigger>() != null)
			{
				GetComponentInChildren<client.OnboardingHelperTutorialTrigger>().disabled = true;
			}
		}
	}

	public bool ValidInteraction()
	{
		return fruitAvailable && gameObject.activeInHierarchy;
	}

	#region IInteraction
	public bool AutoInteraction { get { return false; } }
	public string InteractionText { get { return "Press E to harvest"; } }

	/// <summary>
	/// Without fruitGameObject nothing changes, including fruitAvailable.
	/// </summary>
	public void SetFruitAvailable(bool value)
	{
		if (fruitGameObject != null)
		{
			fruitGameObject.SetActive(value);

			fruitAvailable = value;
			SetTutorialMode(fruitAvailable);
		}
	}

	public void NetworkFruitAvailable(bool value)
	{
		var chunkController = GetComponentInParent<ChunkController>();
		if (chunkController != null)
		{
			if (this.creature != null)
			{
				App.GlobalRPC.SetTreeFruitAvailable(chunkController, this.creature.treeIndex, this.lifeblock.Model.index, value);
			}
			else
			{
				var breakableController = GetComponentInParent<BreakableEntityController>();
				if (breakableController)
				{
					App.GlobalRPC.SetBreakableFruitAvailable(chunkController, breakableController.index, value);
				}
			}
		}
	}

	private void SetSpawnTime()
	{
		if (spawnRate == 0)
		{
			spawnRate = 20.0f * 60.0f;
		}
		// Example: spawnRate 0 becomes 1200 s, and the factor from 0.8 to 1.2 gives 960 to 1440 s.
		timeToSpawn = spawnRate * (Random.value * (1.2f - 0.8f) + 0.8f);
		lastTick = Time.time;
	}

	public void Interact(IInteractionController sender)
	{
		if (ValidInteraction())
		{
			// Local availability is not changed here; it only travels through the RPC.
			NetworkFruitAvailable(false);
			sender.PickUpItem(itemId, App.GameData.ItemManager.GetItemById(itemId).durability);
			SetSpawnTime();
			App.FruitSpawner.AddFruit(this);
		}
	}
	#endregion IInteraction

	public override void OnRemove()
	{
		// Unharvested fruit is dropped as an item; this reads creature.treeIndex, so it assumes a
		// tree-attached fruit.
		if (fruitAvailable)
		{
			var lifeblock = GetComponent<LifeBlock>();
			int lifeblockIndex = lifeblock.Model.index;

			App.EntityFactory.InstantiateItem(this.itemId, transform.position, transform.rotation, creature.controller.Entity, null, lifeblockIndex, creature.treeIndex, (itemEntity) =>
			{
				itemEntity.Drop();
			});
		}

		Destroy(gameObject);
	}

	void OnDestroy()
	{
		App.FruitSpawner.RemoveFruit(this);
	}

	Transform IInteraction.transform
	{
		get { return transform; }
	}

}

}
