/*
 * Places breakables or structures, chosen from the equipped item's placement data, where the
 * player is looking, up to six units away. Equipping loads that data. The first interaction marks
 * the item in use, enters the Place state and places at once, and Interact1Action also calls
 * PlaceEntity for the owner. Placement casts from above the player along the camera and tests the
 * nearest hit against layer, slope and terrain-texture rules. It then picks one entity id at
 * random and passes the spawn to the chunk controller that owns that spot, consuming one item.
 */
using System.Collections;
using System.Collections.Generic;
using jalbevik.creatures.entity;
using jalbevik.creatures.lifeblock;
using UnityEngine;

namespace jalbevik.creatures.items
{
    public class EntityPlacementLogic : StrikeItemLogic
    {
        private EntityPlacementData currentItemData;
        /// <summary>
        /// Maximum ray length, in world units, for finding a placement point.
        /// </summary>
        private float placeDistance = 6f;

        public EntityPlacementLogic(EquippedItemController controller) : base(controller)
        {
            interactDistance = 3.2f;
            damageSoundFlesh = "AxeFleshHit";
            damageSoundEnvironment = "AxeWoodHit";
            InstructionalTextInteract1 = "Place";
            InstructionalTextInteract2 = "Strike";
        }

        public override void ItemEquipped()
        {
            base.ItemEquipped();
            currentItemData = App.GameData.GetEntityPlacementDataForItemId(itemController.currentItem.id);
        }

        public override void Interact1()
        {
            StartPlacement();
        }

        private void StartPlacement()
        {
            if (playerController)
            {
                PlaceState();
            }
        }

        public override void Interact1Action()
        {
            if (playerController.IsOwner)
            {
                PlaceEntity();
            }
        }

        private void PlaceState()
        {
            // Set active state in case the logic was called from somewhere other than the player controller
            itemController.itemInUse = true;
            playerController.SetActiveState(PlayerController.ControllerState.Place);
            playerController.StartCoroutine(ResetItemInUse());
            PlaceEntity();
        }

        private IEnumerator ResetItemInUse()
        {
            yield return new WaitForSeconds(0.25f);
            itemController.itemInUse = false;
        }

        /// <summary>
        /// Returns true only when a spawn call was made and one instance removed. Every branch
        /// inside the loop returns, so only the nearest hit is ever judged; a nearer collider on
        /// another layer blocks placement even if valid ground lies behind it.
        /// </summary>
        private bool PlaceEntity()
        {
            // Starts one unit above the player's pivot and follows the camera's facing rather than
            // the body's.
            Ray ray = new Ray(playerController.transform.position + Vector3.up, playerController.CameraRotation * Vector3.forward);
            RaycastHit[] hits = Physics.RaycastAll(ray, placeDistance, layerMask.value);
            List<RaycastHit> hitList = new List<RaycastHit>(hits);
            // RaycastAll gives hits in no guaranteed order, so they are sorted nearest first.
            hitList.Sort((RaycastHit r1, RaycastHit r2) => { return r1.distance.CompareTo(r2.distance); });

            foreach (RaycastHit hit in hitList)
            {
                // acceptableLayer is a layer index, compared directly with the hit object's layer.
                if (hit.collider.gameObject.layer != currentItemData.acceptableLayer)
                {
                    return false;
                }

                Vector3 position = hit.point;

                // The dot of the surface normal with up is the cosine of the slope: flat ground
                // gives 1, a 30° slope about 0.87, a wall 0. With a slopeLimit of 0.9 the 30°
                // slope is refused.
                float dot = Vector3.Dot(hit.normal, Vector3.up);
                if (dot < currentItemData.slopeLimit)
                {
                    return false;
                }

                // An empty texture list accepts any terrain; otherwise the main texture at the hit
                // point must equal one of the entries.
                if (currentItemData.acceptableTerrainTextures.Length > 0)
                {
                    bool isAcceptableTerrainTexture = false;
                    for (int i = 0; i < currentItemData.acceptableTerrainTextures.Length; i++)
                    {
                        if (currentItemData.acceptableTerrainTextures[i] == TerrainSurface.GetMainTexture(hit.point))
                        {
                            isAcceptableTerrainTexture = true;
                        }
                    }
                    if (!isAcceptableTerrainTexture)
                    {
                        return false;
                    }
                }

                // Place a breakable algorithmically
                int entityIndex = Random.Range(0, currentItemData.entityDataId.Length);
                // The integer Random.Range excludes its upper bound, so the index always falls
                // within entityDataId.
                EntityData data = App.GameData.GetEntityData(currentItemData.entityDataId[entityIndex]);
                if (data.SpawnType == EntityData.Type.Breakable)
                {
                    SpawnBreakable(data, position);
                }
                else
                {
                    // Place a structure
                    SpawnStructure(data, position);
                }

                // One instance is consumed only after a spawn call has been made.
                itemController.RemoveInstance();
                return true;
            }

            return false;
        }

        private void SpawnBreakable(EntityData entityData, Vector3 position)
        {
            // Get hit normal
            Ray ray = new Ray(position + Vector3.up * 100f, Vector3.down);
            RaycastHit hit;
            // Casts straight down from 100 units above, against the acceptable layer only, so the
            // breakable sits on that surface and is tilted to match its normal.
            Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << currentItemData.acceptableLayer);
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);

            // The chunk controller for the scene containing the point creates the breakable.
            SceneSplit scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(hit.point);
            ChunkController controller = App.ChunkManager.ChunkControllerForChunk(scene);
            controller.CreateBreakable(hit.point, rotation, entityData.breakableObjectId);
        }

        private void SpawnStructure(EntityData entityData, Vector3 position)
        {
            // Structures come from serialized life block models stored as text assets under the
            // SavedCreatures resources folder.
            TextAsset textAsset = Resources.Load("SavedCreatures/" + entityData.resourceFile) as TextAsset;
            SceneSplit scene = App.ChunkManager.ModelStreamer.GetSceneAtPosition(position);
            ChunkController controller = App.ChunkManager.ChunkControllerForChunk(scene);

            LifeBlockModel complexModel = LifeBlockModel.Deserialize(textAsset.bytes);
            // Starts from the player's rotation plus a random tilt of -10 to 9 degrees on each
            // axis, because the integer Random.Range excludes 10.
            controller.CreateTree(complexModel, false, position, playerController.transform.rotation * Quaternion.Euler(Random.Range(-10, 10), Random.Range(-10, 10), Random.Range(-10, 10)));
        }
    }
}
