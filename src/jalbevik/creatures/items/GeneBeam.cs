/*
 * Casts a ray from the main camera at a creature or structure and turns the nearest hit into a
 * placement preview: a cursor object built from the selected block's prefab, posed at the snapped
 * attachment point, with optional leg segments and a neck line. Later calls reuse state that the
 * preview leaves behind. The add methods send the cursor pose and `cursorLocalPositionInBlockBody`
 * from the latest preview, so a preview call must come before an add. `rotationAroundZOrientation`
 * is cycled in `Update` and reset after each placement. `FixedUpdate` and `PreviewLifeBlockCast`
 * share the `requestHideNeckPreview` flag to decide when the shared `NeckPreview` line is hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using com.jalbevik.practicalik;
using jalbevik.creatures.lifeblock;
using jalbevik.creatures.entity;
using jalbevik.input;

namespace jalbevik.creatures.items
{
    /// <summary>
    /// GeneBeam is a plain class, not a MonoBehaviour, so `Update` and `FixedUpdate` only run when
    /// its owner calls them.
    /// </summary>
    public class GeneBeam
    {
        /// <summary>
        /// Holds a layer index from `LayerMask.NameToLayer`, not a bit mask. Each constructor sets
        /// it, and the nested `NeckPreview` reads it when it builds its objects.
        /// </summary>
        public static LayerMask GeneBeamPreview;
        public static LayerMask GeneBeamPreviewStructure;

        /// <summary>
        /// Snapping step is one third of a local unit. For example, 0.4 becomes round(1.2) = 1, and
        /// 1 / 3 ≈ 0.333.
        /// </summary>
        const float cellsPerWorldUnit = 3.0f;
        
        /// <summary>
        /// Set to the creature of the last block hit by a non-heart or structure preview.
        /// </summary>
        public Creature cachedCreature;
        /// <summary>
        /// The cursor is rebuilt whenever this id differs from `currentCursorId`. -1 there means no
        /// cursor exists.
        /// </summary>
        int currentLifeBlockId;
        int currentCursorId = -1;
        GameObject cursor;

        public Draggable FollowCamDraggable;

        /// <summary>
        /// Handshake with `FixedUpdate`. A preview that draws the neck line clears the flag. A
        /// fixed step that finds the flag still set hides the line.
        /// </summary>
        public bool requestHideNeckPreview = false;

        /// <summary>
        /// Written by the preview methods in the hit block's local space and sent by
        /// `AddLifeBlockCast`. It is only as current as the last preview.
        /// </summary>
        Vector3 cursorLocalPositionInBlockBody;
        Transform cursorBodyTransform;


        /// <summary>
        /// Local offset of the prefab's Body child at creation. It is restored on every reuse of
        /// the cursor.
        /// </summary>
        Vector3 defaultBodyPos;

        /// <summary>
        /// Counts quarter turns, 0 to 3, applied to the cursor. It returns to 0 after each
        /// placement.
        /// </summary>
        int rotationAroundZOrientation = 0;
        LifeBlockHelper helper;

        LifeBlockData lifeBlockData;

        /// <summary>
        /// Remembered so the next `HighlightLifeBlock` call can unhighlight the previous chain.
        /// </summary>
        List<LifeBlockModel> highlightedBlocks;
        LifeBlock lastHitLifeBlock = null;
        /// <summary>
        /// `creatureMask` is for creature casts. `structureMask` adds Terrain for structure casts, so the
        /// ground can be hit there.
        /// </summary>
        int creatureMask;
        int structureMask;
        int terrainLayer;
        int noPlacementLayer;

        public bool highlightPreview = false;

        /// <summary>
        /// The layer indices are resolved by name once, here, and reused for every cast.
        /// </summary>
        public GeneBeam() {
            creatureMask = LayerMaskExtensions.Create (App.Layers.BlockMove, App.Layers.Heart, App.Layers.BlockMoveNoPlacement, App.Layers.StructurePlane);
            structureMask = LayerMaskExtensions.Create (App.Layers.BlockMove, App.Layers.Heart, App.Layers.BlockMoveNoPlacement, App.Layers.StructurePlane, App.Layers.Terrain);
            GeneBeamPreview = LayerMask.NameToLayer (App.Layers.GeneBeamPreview);
            noPlacementLayer = LayerMask.NameToLayer (App.Layers.BlockMoveNoPlacement);
            terrainLayer = LayerMask.NameToLayer (App.Layers.Terrain);
        }

        /// <summary>
        /// A new `HashId` makes the next `Cursor()` call rebuild the preview. `Update` and the
        /// casts dereference `lifeBlockData`, so this must be called before them.
        /// </summary>
        public void SetLifeBlockData(LifeBlockData data) {
            lifeBlockData = data;
            currentLifeBlockId = data.HashId;
        }

        GameObject thigh;
        GameObject calf;
        GameObject foot;
        float nodeLength;

        bool limbPreview = false;
        /// <summary>
        /// Returns the preview object and creates it lazily. It is rebuilt only when the selected
        /// block id changed or the object was destroyed, for example by `ClearCursor`.
        /// </summary>
        GameObject Cursor() {
            if (currentCursorId != currentLifeBlockId || cursor == null) {
                GameObject.Destroy(cursor);
                if (thigh != null) { GameObject.Destroy(thigh); }
                if (calf != null) { GameObject.Destroy(calf); }
                if (foot != null) { GameObject.Destroy(foot); }
                var model = new LifeBlockModel(currentLifeBlockId);
                cursor = GameObject.Instantiate(Resources.Load<GameObject>(model.Data.Source));
                // Fence prefabs get a `FenceBeamHelper` on each child whose name starts with
                // "FenceB". `PreviewLifeBlockCastStructure` calls `CastBeams` on these helpers
                // every frame.
                if (cursor.transform.Find("FenceBeam") != null) {
                    for (int i = 0; i < cursor.transform.childCount; ++i) {
                        if (cursor.transform.GetChild(i).name.StartsWith("FenceB")) {
                            cursor.transform.GetChild(i).gameObject.AddComponent<FenceBeamHelper>();
                        }
                    }
                }

                cursor.layer = GeneBeamPreview;
                cursor.tag = "Temporary";
                var body = cursor.transform.FindChild("Body");
                helper = cursor.GetComponent<LifeBlockHelper>();


                // Limb blocks get separate thigh, calf and foot objects, which `ReorientateLimb`
                // poses.
                limbPreview = model.Data.IsLimb;
                if (limbPreview) {
                    CreateLimbCursor(model);
                }

                // Disables every collider, inactive ones included. Disabled colliders are not
                // returned by the beam's own `RaycastAll`, so the preview can neither block the
                // cast nor collide.
                foreach (var collider in cursor.GetComponentsInChildren<Collider>(true)) {
                    collider.enabled = false;
                }

                // The outline look is applied only when the cursor is built. Changing
                // `highlightPreview` later has no effect until the cursor is rebuilt.
                if (highlightPreview) {
                    foreach (var renderer in cursor.GetComponentsInChildren<MeshRenderer>(true)) {
                        ChangeShader(renderer);
                    }
                    foreach (var renderer in cursor.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
                        ChangeShader(renderer);
                    }
                }
                
                cursorBodyTransform = body;
                defaultBodyPos = cursorBodyTransform.localPosition;
                currentCursorId = currentLifeBlockId;
            }
            else {
                // When the cursor is reused, Body is put back at its prefab offset on every call,
                // so moves made to it during a frame do not build up.
                cursorBodyTransform.localPosition = defaultBodyPos;
            }
            return cursor;
        }

        /// <summary>
        /// Instantiates the three segments named by the limb's `LimbData` and parents them under
        /// the cursor. `nodeLength` is the length of one segment in world units.
        /// </summary>
        void CreateLimbCursor(LifeBlockModel model) {
            limbPreview = true;
            var thighModel = new LifeBlockModel (model.Data.LimbData.ThighLifeBlockId);
            var calfModel = new LifeBlockModel (model.Data.LimbData.CalfLifeBlockId);
            var footModel = new LifeBlockModel (model.Data.LimbData.FootLifeBlockId);

            thigh = GameObject.Instantiate(Resources.Load<GameObject>(thighModel.Data.Source));
            calf = GameObject.Instantiate(Resources.Load<GameObject>(calfModel.Data.Source));
            foot = GameObject.Instantiate(Resources.Load<GameObject>(footModel.Data.Source));
            nodeLength = model.Data.LimbData.NodeLength;
            thigh.transform.parent = cursor.transform;
            calf.transform.parent = cursor.transform;
            foot.transform.parent = cursor.transform;
        }

        /// <summary>
        /// Lays out a three-segment leg preview from the cursor toward `parent`. The segments are
        /// unparented first so their world poses are set directly and do not inherit the cursor's
        /// rotation. `lookDir` goes into parent space and back out, so `lookDirWorld` is the
        /// cursor's forward as it was before any snap below. It serves as the up hint for the
        /// `LookAt` calls.
        /// </summary>
        void ReorientateLimb(Transform parent, bool ignoreBaseSnap = false) {
            thigh.transform.parent = null;
            calf.transform.parent = null;
            this.foot.transform.parent = null;
            var lookDir = parent.InverseTransformDirection(cursor.transform.forward);
            var lookDirWorld = parent.TransformDirection(lookDir);
            var upDir =  parent.transform.TransformDirection(parent.GetComponent<Attachable>().InheritedLocalUp);
            var forwardDir =  parent.transform.TransformDirection(parent.GetComponent<Attachable>().InheritedLocalForward);

            // An angle under 10° means the cursor points almost straight against the parent's
            // inherited up. In that case the base is snapped to the parent's inherited forward and
            // up.
            float angle = Vector3.Angle(-upDir, cursor.transform.forward);

            // Walks up to the root transform. The root's position, seen from the cursor in the
            // root's own axes, tells which side of the body the limb is on.
            var root = parent;
            while(root != null) {
                if (root.transform.parent == null) {
                    break;
                }
                root = root.transform.parent;
            }

            var rootDirection = root.InverseTransformDirection(root.position - cursor.transform.position);
            // Bend targets for the knee and foot, in cursor space, in units of `nodeLength`. With
            // `nodeLength` 1 on the positive side, the knee target is (0.4, -1, 0) and the foot
            // target is (0, -2, 0).
            var kneeOffset = new Vector3(0.4f,-1,0);
            var footOffset = new Vector3(0, -2,0);

            if (lifeBlockData.LimbData.IsArachnid == false) {
                if (angle < 10 && ignoreBaseSnap == false) {
                    Debug.Log("NO FLIP ANGLE " + angle);
                    cursor.transform.rotation = Quaternion.LookRotation(forwardDir, upDir);

                }
                // On the negative-x side the knee and foot offsets are mirrored. The snapped base
                // turns by PI/2 around its up, in the opposite direction to the other side.
                if (rootDirection.x < 0) {
                    kneeOffset.x *= -1;
                    footOffset.x *= -1;
                    if (ignoreBaseSnap == false && angle < 10 ) {
                        cursor.transform.RotateAround(cursor.transform.up, Mathf.PI /2.0f);
                    }
                    Debug.Log("A");
                } else {
                    Debug.Log("B");
                    if (ignoreBaseSnap == false && angle < 10 ) {
                        cursor.transform.RotateAround(cursor.transform.up, -Mathf.PI /2.0f);
                    }
                }
            }
            else {
                // Arachnid legs always snap the base when the angle is small, even when
                // `ignoreBaseSnap` is set. They use fixed forward-reaching offsets with no side
                // mirroring.
                if (angle < 10) {
                    Debug.Log("NO FLIP ANGLE " + angle);
                    cursor.transform.rotation = Quaternion.LookRotation(forwardDir, upDir);

                }
                kneeOffset = new Vector3(0,-0.1f,0.4f);
                footOffset = new Vector3(0,-0.5f,0.7f);
            }



            // The thigh aims at the knee target and the calf at the foot target.
            var kneeTarget = cursor.transform.TransformPoint(kneeOffset * nodeLength);
            var footTarget = cursor.transform.TransformPoint(footOffset * nodeLength);

            // Each segment is centred half a node length along its own forward. With `nodeLength`
            // 1, the thigh centre sits 0.5 from the cursor and the calf starts at 1.0, the end of
            // the thigh.
            var offset = nodeLength / 2.0f; 

            thigh.transform.position = cursor.transform.position;
            thigh.transform.LookAt(kneeTarget, lookDirWorld);
            thigh.transform.position += thigh.transform.forward * offset;

            calf.transform.position = thigh.transform.position + (thigh.transform.forward * offset);
            calf.transform.LookAt(footTarget, lookDirWorld);
            calf.transform.position += calf.transform.forward * offset;

            // The foot sits at the end of the calf with the calf's rotation. It is then rolled
            // about its forward, and the direction of the roll depends on the side.
            this.foot.transform.position = calf.transform.position + (calf.transform.forward * offset);
            this.foot.transform.rotation = calf.transform.rotation;
            
            if (rootDirection.x < 0) {
                this.foot.transform.RotateAround(this.foot.transform.forward, Mathf.PI /2.0f);
            } else {
                this.foot.transform.RotateAround(this.foot.transform.forward, -Mathf.PI /2.0f);

            }
        }

        /// <summary>
        /// Works on the renderer's own material instances, so shared prefab materials stay
        /// unchanged. Only materials on the Standard shader are switched: they become 25% white and
        /// transparent with a blue outline. Other materials are copied back as they are.
        /// </summary>
        void ChangeShader(Renderer renderer) {
            var materials = new Material[renderer.materials.Length];
            for (int i = 0; i < renderer.materials.Length; i++) {
                materials[i] = renderer.materials[i];
                if (materials[i].shader != Shader.Find("Standard")) {
                    continue;
                }
                materials[i].shader = Shader.Find("Standard (Outlined)");
                materials[i].SetTransparent().SetColor("_Color", new Color(1f, 1f, 1f, 0.25f));
                materials[i].SetColor("_OutlineColor", new Color(0, 0.5f, 1.0f, 0.4f));
            }
            renderer.materials = materials;
        }

        /// <summary>
        /// Passing the heart returns at once, so the previous highlight stays. Passing null only
        /// clears the previous highlight. A block inside a limb is replaced by its parent, so the
        /// whole chain returned by `GetBlocksInChain` lights up together.
        /// </summary>
        public void HighlightLifeBlock(LifeBlock block) {
            if (block != null && block.Model.Data.HashId == LifeblockFactory.HeartID) {
                return;
            }

            if (highlightedBlocks != null && highlightedBlocks.Count > 0) {
                foreach (var highlightedBlock in highlightedBlocks) {
                    if (highlightedBlock.lifeBlock != null) {
                        highlightedBlock.lifeBlock.UnHighlight();
                    }
                }
            }

            if (block != null) {
                if (block.Attachable.IsPartOfLimb) {
                    block = block.Model.parent.lifeBlock;
                }
                highlightedBlocks = block.Model.GetBlocksInChain();
                foreach (var highlightedBlock in highlightedBlocks) {
                    if (highlightedBlock.lifeBlock != null) {
                        highlightedBlock.lifeBlock.Highlight();
                    }
                }
            }
        }

        /// <summary>
        /// Tears down all preview state. It releases the face-camera draggable, hides the shared
        /// neck line and destroys the cursor and leg segments. Resetting `currentCursorId` and
        /// `lastHitLifeBlock` makes the next preview rebuild the cursor and re-apply the highlight.
        /// </summary>
        public void ClearCursor() {
            if (Draggable.GeneBeamNeckPreview != null) {
                Draggable.GeneBeamNeckPreview.SetFaceCamera (false);
                Draggable.GeneBeamNeckPreview = null;
                FollowCamDraggable = null;
            }
            jalbevik.creatures.items.GeneBeam.NeckPreview.Instance.Hide();
            if (cursor != null) {
                GameObject.Destroy(cursor);
                currentCursorId = -1;
            }
            if (thigh != null) {
                GameObject.Destroy(thigh);
            }
            if (calf != null) {
                GameObject.Destroy(calf);
            }
            if (foot != null) {
                GameObject.Destroy(foot);
            }
            lastHitLifeBlock = null;
            limbPreview = false;
        }

        /// <summary>
        /// Hides the neck line only if no preview cleared the flag since the previous fixed step,
        /// then re-arms the flag. If a preview renders and clears the flag, the next step keeps the
        /// line. If the following step finds no new render, it hides the line.
        /// </summary>
        public void FixedUpdate() {
            if (requestHideNeckPreview) {
                jalbevik.creatures.items.GeneBeam.NeckPreview.Instance.Hide();
            }

            requestHideNeckPreview = true;
        }

        /// <summary>
        /// Each press of Interact advances the quarter-turn count 0→1→2→3→0. Limbs are excluded
        /// because their pose comes from `ReorientateLimb`.
        /// </summary>
        public void Update() {
            if (CrossPlatformInputManager.GetButtonDown("Interact") && !lifeBlockData.IsLimb) {
                rotationAroundZOrientation ++;
                if (rotationAroundZOrientation > 3) {
                    rotationAroundZOrientation = 0;
                }
            }

            // After this block, both `Draggable.GeneBeamNeckPreview` and `FollowCamDraggable` are
            // always null. Any draggable chosen by the last preview has face-camera turned off, so
            // a preview has to choose it again every frame.
            Draggable.GeneBeamNeckPreview = FollowCamDraggable;
            if (FollowCamDraggable != null) {
                Draggable.GeneBeamNeckPreview = null;
                FollowCamDraggable.SetFaceCamera (false);
                FollowCamDraggable = null;
            }
        }
        
        // Cast a gene beam onto the target creature, the local player's creature
        // Checks if there would be a valid point to place the blockt there, based on the current target lifeblock assigned to this object
        // If it's attachable, displays the preview, and returns true.  Returns false if it hits something incompatible
        public bool PreviewLifeBlockCast(Creature target, bool noCursor = false) {
            // The animation advances once per preview call, so its speed follows the call rate.
            jalbevik.creatures.items.GeneBeam.NeckPreview.Instance.UpdatePhase();

            var beamResult = this.CastToCreature(target);
            // True only when the nearest hit along the beam belongs to `target`.
            if (beamResult.hitCreature) {
                // Highlighting shit

                    if (highlightPreview && lastHitLifeBlock != beamResult.hitLifeBlock) {
                        HighlightLifeBlock(beamResult.hitLifeBlock);
                        lastHitLifeBlock = beamResult.hitLifeBlock;
                        if (noCursor) {
                            return true;
                        }
                    
                    }

                    if (noCursor) {
                        return false;
                    }

                // How far away to place it from the block you're hitting
                cursorLocalPositionInBlockBody = beamResult.hitLifeBlock.transform.InverseTransformPoint(beamResult.hit.point + (beamResult.hit.normal * (lifeBlockData.PlacementForwardMultiplier * Creature.SizeFactor(beamResult.hitLifeBlock.creature.Size))));
                
                // Grid shit
                if (!CrossPlatformInputManager.GetButton("GridOff")) {
                    // Holding GridOff skips snapping. Otherwise the block axis whose dot with the
                    // normal exceeds 0.9 in magnitude is the face axis. The two local coordinates
                    // across that face are rounded to thirds, and the offset along the normal is
                    // kept.
                    float forward = Vector3.Dot(beamResult.hitLifeBlock.transform.forward, beamResult.hit.normal);
                    float up = Vector3.Dot(beamResult.hitLifeBlock.transform.up, beamResult.hit.normal);
                    float right = Vector3.Dot(beamResult.hitLifeBlock.transform.right, beamResult.hit.normal);
                    if (forward > 0.9f || forward < -0.9f) {
                        cursorLocalPositionInBlockBody.x = (Mathf.RoundToInt(cursorLocalPositionInBlockBody.x * cellsPerWorldUnit)) / cellsPerWorldUnit;
                        cursorLocalPositionInBlockBody.y = (Mathf.RoundToInt(cursorLocalPositionInBlockBody.y * cellsPerWorldUnit)) / cellsPerWorldUnit;
                    }
                    else if (up > 0.9f || up < -0.9f) {
                        cursorLocalPositionInBlockBody.x = (Mathf.RoundToInt(cursorLocalPositionInBlockBody.x * cellsPerWorldUnit)) / cellsPerWorldUnit;
                        cursorLocalPositionInBlockBody.z = (Mathf.RoundToInt(cursorLocalPositionInBlockBody.z * cellsPerWorldUnit)) / cellsPerWorldUnit;
                    }
                    else if (right > 0.9f || right < -0.9f) {
                        cursorLocalPositionInBlockBody.y = (Mathf.RoundToInt(cursorLocalPositionInBlockBody.y * cellsPerWorldUnit)) / cellsPerWorldUnit;
                        cursorLocalPositionInBlockBody.z = (Mathf.RoundToInt(cursorLocalPositionInBlockBody.z * cellsPerWorldUnit)) / cellsPerWorldUnit;
                    }
                }

                // A bad target removes any existing preview, so a stale cursor is not left
                // hanging. Bad targets are an invalid hit, a no-placement collider, or a
                // heart-mode creature with a block that disallows attachment.
                if (
                    beamResult.hit.collider.gameObject.layer == terrainLayer || 
                    !beamResult.hitLifeBlock.IsValidHit() ||
                    beamResult.hit.collider.gameObject.layer == noPlacementLayer ||
                    (
                        (target.HeartMode() && !lifeBlockData.AllowAttachment)
                    )
                ) {
                    ClearCursor();
                    return false;
                }

                var cursor = Cursor();

                if (cursor != null) {
                    // In heart mode the cursor copies the hit block's pose exactly and is scaled
                    // by the creature's size factor below.
                    if (beamResult.hitLifeBlock.creature.HeartMode()) {
                        cursor.transform.position = beamResult.hitLifeBlock.transform.position;
                        cursor.transform.rotation = beamResult.hitLifeBlock.transform.rotation;
                    }
                    else {
                        cachedCreature = beamResult.hitLifeBlock.creature;
                        Quaternion rotation;
                        var hitDirection =  beamResult.hitLifeBlock.transform.InverseTransformDirection(beamResult.hit.normal);
                        // `CalculateRotation` derives the attachment rotation from the hit
                        // direction in block space and the block data's flags.
                        LifeBlock.CalculateRotation(beamResult.hitLifeBlock.transform, hitDirection, out rotation, lifeBlockData.UseParentUp, false, lifeBlockData.ReorientToParent, beamResult.hitLifeBlock.transform.forward, beamResult.hitLifeBlock.transform.up, beamResult.hitLifeBlock.IsVoxel, beamResult.hitLifeBlock.Model);
                        cursor.transform.position = beamResult.hitLifeBlock.transform.TransformPoint(cursorLocalPositionInBlockBody);
                        cursor.transform.rotation = rotation;
                        // The quarter-turn count becomes degrees, so a count of 2 gives 2 × PI ×
                        // 0.5 × Rad2Deg = 180°. The turn is a roll about the cursor's forward.
                        cursor.transform.RotateAround(cursor.transform.position, cursor.transform.forward, rotationAroundZOrientation * Mathf.PI * 0.5f * Mathf.Rad2Deg);
                        
                        // If insertion from mirror, mirror block again, to render symmetrically
                        if (helper != null && helper.Mirroring) {
                            LifeBlock.SetActiveSide(LifeBlock.GetSide (beamResult.hitLifeBlock.transform, cursor.transform), helper);
                        }

                        // Mouths and eyes show the neck chain from the hit block. A parent is
                        // picked to face the camera only when all of these hold: the hit block is
                        // not a voxel, the hit block is not a mouth that allows attachment, no
                        // child is already a mouth, the chain is not empty, no child allows
                        // attachment, and the placed block cannot see.
                        if (lifeBlockData.IsMouth || lifeBlockData.CanSee) {
                            var idealParent = beamResult.hitLifeBlock;
                            var hasAllowableAttachmentSiblings = false;
                            var isMouth = false;
                            foreach (var child in idealParent.Model.Children) {
                                if (child.Data.AllowAttachment) {
                                    hasAllowableAttachmentSiblings = true;
                                }
                                if (child.Data.IsMouth) {
                                    isMouth = true;
                                }
                            }

                            var neckChain = LookingNeck.CheckDepthNonNeckBlocksOnly(idealParent.Attachable);

                            NeckPreview.Instance.Render(neckChain, cursor.transform.position, beamResult.hitLifeBlock);
                            
                            // Keeps the neck line through the next fixed step (see `FixedUpdate`).
                            requestHideNeckPreview = false;

                            int count = neckChain.Count;

                            if (idealParent != null) {
                                if (!idealParent.IsVoxel && (!beamResult.hitLifeBlock.Model.Data.IsMouth || !beamResult.hitLifeBlock.Model.Data.AllowAttachment)) {

                                    if (!isMouth && count > 0 && !hasAllowableAttachmentSiblings && !lifeBlockData.CanSee) {
                                        // The previous draggable stops facing the camera first, so
                                        // only one faces it at a time.
                                        if (FollowCamDraggable != null) {
                                            FollowCamDraggable.SetFaceCamera (false);
                                        }
                                        FollowCamDraggable = idealParent.Attachable as Draggable;
                                        Draggable.GeneBeamNeckPreview = FollowCamDraggable;
                                    }
                                }
                            }
                        }
                    }

                    if (beamResult.hitLifeBlock.creature.HeartMode()) {
                        cursor.transform.localScale = Vector3.one * Creature.SizeFactor(beamResult.hitLifeBlock.creature.Size);
                    }
                    else {
                        cursor.transform.localScale = Vector3.one;
                    }

                    // `limbNode` equal to `byte.MaxValue` marks a block outside any limb. When the
                    // hit block is inside a limb, the leg is posed against its parent with no base
                    // snap.
                    if (limbPreview == true) {
                        // If we are attaching a lifeblock to the limb itself, we want to instead look at the "hip" which is the end of the cone blocks
                        if (beamResult.hitLifeBlock.Model.limbNode != byte.MaxValue) {
                            var parent = beamResult.hitLifeBlock.Model.parent.lifeBlock.transform;
                            ReorientateLimb(parent, ignoreBaseSnap: true);
                        }
                        // If we are just putting a shoulder joint down
                        else {
                            ReorientateLimb(beamResult.hitLifeBlock.transform, ignoreBaseSnap: false);
                        }
                    }


                    // On structures, a hit block whose multiplier exceeds 1.5 overrides the
                    // snapped position. The cursor goes that many units straight up from the
                    // block's origin, then out along the normal by the width multiplier.
                    if (beamResult.hitLifeBlock.creature.IsStructure && beamResult.hitLifeBlock.Model.Data.PlacementForwardMultiplier > 1.5f) {
                        cursor.transform.position = beamResult.hitLifeBlock.transform.position + (Vector3.up *  beamResult.hitLifeBlock.Model.Data.PlacementForwardMultiplier);
                        cursor.transform.position += beamResult.hit.normal * lifeBlockData.PlacementStructureWidthMultiplier;
                    }
                }

                return true;
            }


            return false;
        }
        

        // Variant of the above, specifically for how structure lifeblocks are hit by the gene beam.
        public bool PreviewLifeBlockCastStructure(Creature target) {
            // Any nearest hit within 100 units counts, terrain included, whether or not it belongs
            // to `target`. A hit with no `LifeBlock`, such as the ground, falls back to the
            // target's plane block.
            jalbevik.creatures.items.GeneBeam.NeckPreview.Instance.UpdatePhase();
            var beamResult = this.CastToCreatureStructure(target);

            if (beamResult.hitCreature) {

                if(Input.GetKeyDown(KeyCode.U) && beamResult.hitLifeBlock != null) {
                    target.DebugRenderIsland(beamResult.hitLifeBlock.Model);
                }
                if(Input.GetKeyDown(KeyCode.Y)) {
                    target.DebugRenderMap();
                }


                if (beamResult.hitLifeBlock == null) {
                    beamResult.hitLifeBlock = target.GetPlaneBlock();
                }

                if (beamResult.hit.collider.gameObject.layer == noPlacementLayer || (beamResult.hitLifeBlock.creature.HeartMode() && !lifeBlockData.AllowAttachment)) {
                    ClearCursor();
                    return false;
                }

                var cursor = Cursor();

                if (cursor != null) {
                    cachedCreature = beamResult.hitLifeBlock.creature;
                    var hitDirection =  beamResult.hitLifeBlock.transform.InverseTransformDirection(beamResult.hit.normal);
                    // Unlike the creature path, the raw hit point is used here with no push along
                    // the normal.
                    cursorLocalPositionInBlockBody = beamResult.hitLifeBlock.transform.InverseTransformPoint(beamResult.hit.point);
                    var fenceBeamHelpers = cursor.transform.GetComponentsInChildren<FenceBeamHelper>();
                    foreach (FenceBeamHelper fbHelper in fenceBeamHelpers) {
                        fbHelper.CastBeams();
                    }

                    // Grid shit
                    if (!CrossPlatformInputManager.GetButton("GridOff")) {
                        float forward = Vector3.Dot(beamResult.hitLifeBlock.transform.forward, beamResult.hit.normal);
                        float up = Vector3.Dot(beamResult.hitLifeBlock.transform.up, beamResult.hit.normal);
                        float right = Vector3.Dot(beamResult.hitLifeBlock.transform.right, beamResult.hit.normal);
                    }

                    {
                        Vector3 position = Vector3.zero;
                        Quaternion rotation = Quaternion.identity;
                        Vector3 forward = beamResult.hitLifeBlock.transform.TransformPoint(cursorLocalPositionInBlockBody);
                        LifeBlock.CalculateStructurePositionRotation(hitDirection, out rotation, out position, beamResult.hitLifeBlock.Model, lifeBlockData, forward);

                        {
                            // Snaps to whole units in the plane block's space. Fences are also
                            // snapped to multiples of 3 on x and z. For example, x = 4.4 rounds to
                            // 4, then round(4 / 3) × 3 = 3, and x = 5.6 gives 6.
                            Vector3 position_ = target.GetPlaneBlock().transform.InverseTransformPoint(position);
                            cursor.transform.rotation = rotation;

                            // Grid shit
                            position_.x = Mathf.Round(position_.x);
                            position_.y = Mathf.Round(position_.y);
                            position_.z = Mathf.Round(position_.z);

                            if (lifeBlockData.HashId == LifeblockFactory.FenceID) {
                                position_.x = Mathf.Round(position_.x / 3f) * 3;
                                position_.z = Mathf.Round(position_.z / 3f) * 3;
                            }

                            position_ = target.GetPlaneBlock().transform.TransformPoint(position_);
                            cursor.transform.position = position_;
                            // Structures turn in quarter steps about their up axis, a yaw, not the
                            // roll used for creature blocks.
                            cursor.transform.RotateAround(cursor.transform.position, cursor.transform.up, rotationAroundZOrientation * Mathf.PI * 0.5f * Mathf.Rad2Deg);

                            // An even width moves the cursor half a world unit against its right
                            // axis. A width-2 piece then sits between grid points instead of
                            // centred on one.
                            if (lifeBlockData.StructureData.Width % 2 == 0) {
                                float angle = Vector3.Angle(Vector3.forward, cursor.transform.forward);
                                float angle2 = Vector3.Angle(Vector3.right, cursor.transform.forward);
                                position_ -= cursor.transform.right * 0.5f;
                                if (angle == 0) {
                                }
                                cursor.transform.position = position_;
                            }

                            // An overlap returns false but leaves the cursor visible and in place.
                            var structureHelper = cursor.GetComponentInChildren<LifeBlockStructureHelper>();
                            if (structureHelper != null) {
                                var placementAllowed = structureHelper.CheckCollisions(target, true, lifeBlockData);
                                if (!placementAllowed) {
                                    return false;
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the matching children. The list is empty when there are none.
        /// </summary>
        public List<LifeBlockModel> GetChildrenWithAllowAttachment(LifeBlockModel model) {
            List<LifeBlockModel> s = new List<LifeBlockModel>();

            foreach (var child in model.Children) {
                if (child.Data.AllowAttachment) {
                    s.Add(child);
                }
            }
            return s;
        }

        /// <summary>
        /// One shared singleton per process, created on first access: a LineRenderer with 7
        /// vertices plus 7 pooled balls parented to it. The balls slide along the segments
        /// according to `Phase`.
        /// </summary>
        public class NeckPreview {
            GameObject previewBallPrefab;
            List<GameObject> balls;
            GameObject line;
            public float Phase;
            public LifeBlock cachedStructureBlock;

            static NeckPreview instance;

            public LifeBlock oldHitLifeBlock;

            /// <summary>
            /// The layer comes from the static `GeneBeamPreview`, so it is whatever the GeneBeam
            /// constructors last set before first access.
            /// </summary>
            public NeckPreview() {
                line = new GameObject("GeneBeamNeckPreview");
                line.AddComponent<LineRenderer>();
                line.GetComponent<LineRenderer>().SetWidth(0.05f, 0.05f);
                line.layer = GeneBeamPreview;
                Material neckMaterial = (Material)Resources.Load("GeneLineMaterial");
                line.GetComponent<LineRenderer>().material = neckMaterial;
                
                balls = new List<GameObject>();
                previewBallPrefab = (GameObject)Resources.Load("Prefabs/GeneSpherePreviewBall");
                for(int i = 0; i < 7; ++i) {
                    GameObject ball = GameObject.Instantiate(previewBallPrefab);
                    ball.transform.parent = line.transform;
                    ball.layer = GeneBeamPreview;
                    balls.Add(ball);
                    ball.SetActive(false);
                }
            }
            
            public static NeckPreview Instance {
                get {
                    if (instance == null) {
                        instance = new NeckPreview();
                    }
                    return instance;
                }
            }

            /// <summary>
            /// The balls are children of the line, so deactivating the line hides them too.
            /// </summary>
            public void Hide() {
                line.SetActive(false);
            }
    
            /// <summary>
            /// A chain of 0 or 1 entries returns without changing anything, so an earlier line
            /// stays until hidden. The chain is capped at 6, and only `count` − 1 entries are
            /// drawn. Leftover vertices collapse onto the last drawn point. For 3 entries the
            /// vertices are cursor, list[0], list[1], then list[1] four more times.
            /// </summary>
            public void Render(List<Attachable> list, Vector3 cursor, LifeBlock hitLifeBlock) {
                if (list.Count > 1) {
                    line.SetActive(true);
                }
                else {
                    return;
                }
                int count = list.Count;
                if (count > 6) {
                    count = 6;
                }
                line.GetComponent<LineRenderer>().SetVertexCount(7);
                line.GetComponent<LineRenderer>().SetPosition(0, cursor);
                balls[0].SetActive(true);
                balls[0].transform.position = Vector3.Lerp(cursor, list[0].transform.position, Phase);

                Vector3 endPos = Vector3.zero;
                for(int i = 0; i < 6; ++i) {
                    if (i < count - 1) {
                        line.GetComponent<LineRenderer>().SetPosition(i + 1, list[i].transform.position);
                        endPos = list[i].transform.position;
                        balls[i + 1].SetActive(true);
                        if (i < list.Count) {
                            // Each visible ball lerps between list[i] and list[i + 1]. Here i + 1
                            // < `count` ≤ `list.Count`, so the index stays in range.
                            balls[i + 1].transform.position = Vector3.Lerp(list[i].transform.position, list[i + 1].transform.position, Phase);
                        }
                    }
                    else {
                        line.GetComponent<LineRenderer>().SetPosition(i + 1, endPos);
                        balls[i + 1].SetActive(false);
                    }
                }

                this.oldHitLifeBlock = hitLifeBlock;
            }

            /// <summary>
            /// Adds 0.03 per call and wraps past 1. Starting from 0, the 34th call reaches 1.02 and
            /// resets, so one cycle lasts 34 calls.
            /// </summary>
            public void UpdatePhase() {
                Phase += 0.03f;
                if (Phase > 1.0f) {
                    Phase = 0.0f;
                }
            }
        }

        /// <summary>
        /// When `hitCreature` is false, `hit` is default and `hitLifeBlock` is null.
        /// </summary>
        public class BeamResult {
            public bool hitCreature;
            public RaycastHit hit;
            public LifeBlock hitLifeBlock;
        }

        /// <summary>
        /// Re-casts at the moment of placement and repeats the preview's checks, except the terrain
        /// test. The result goes to the server as an RPC. Position, orientation and roll come from
        /// the cursor state left by the latest `PreviewLifeBlockCast`.
        /// </summary>
        public bool AddLifeBlockCast(Creature target) {
            // Make sure we are aiming at our target
            var beamResult = this.CastToCreature(target);
            if (beamResult.hitCreature) {
                // What to do with the block after we place it.
                // Place on the block you are hitting, in the parent position index, on a given orientation, in a given location.
                // Sends an RPC because we gotta sync.

                if (
                    !beamResult.hitLifeBlock.IsValidHit() ||
                    beamResult.hit.collider.gameObject.layer == noPlacementLayer ||
                    (
                        (target.HeartMode() && !lifeBlockData.AllowAttachment)
                    )
                ) {
                    return false;
                }

                if (beamResult.hitLifeBlock.creature.HeartMode()) {
                    // Heart-mode creatures take the block with parent index -1, orientation 0 and
                    // a zero position.
                    App.GlobalRPC.CreatureAddLifeBlock(target.controller.Entity.NetworkedObject.NetworkedId, -1, lifeBlockData.HashId, 0, Vector3.zero, 0);
                    TrackLifeblockAdded();
                    return true;
                }
                // The orientation index is taken from the cursor's forward in the hit block's
                // space. Structure blocks use the surface normal instead.
                var orientation = LifeBlockModel.OrientationForVector(beamResult.hitLifeBlock.transform.InverseTransformDirection(cursor.transform.forward));


                // Rotate it so your player looks at where you want to place the blokc.
                if (lifeBlockData.IsStructure) {
                    orientation = LifeBlockModel.OrientationForVector(beamResult.hitLifeBlock.transform.InverseTransformDirection(beamResult.hit.normal));
                }

                App.GlobalRPC.CreatureAddLifeBlock(target.controller.Entity.NetworkedObject.NetworkedId, beamResult.hitLifeBlock.Model.index, lifeBlockData.HashId, (int)orientation, cursorLocalPositionInBlockBody, rotationAroundZOrientation);
                // Reset after sending, so the next block starts unrotated.
                rotationAroundZOrientation = 0;
                
                TrackLifeblockAdded();

                // We've placed a lifeblock, so return true
                return true;
            }
            return false;
        }
        
        // Variation for structure blocks for how the cursorLocalPositionBodyBlock it placed when an object is painted.
        public bool AddLifeBlockCastStructure(Creature target) {
            // Make sure we are aiming at our target
            var beamResult = this.CastToCreatureStructure(target);

            if (beamResult.hitCreature) {
                if (beamResult.hitLifeBlock == null) {
                    beamResult.hitLifeBlock = target.GetPlaneBlock();
                }
                // What to do with the block after we place it.
                // Place on the block you are hitting, in the parent position index, on a given orientation, in a given location.
                // Sends an RPC because we gotta sync.

                if (
                    beamResult.hit.collider.gameObject.layer == noPlacementLayer ||
                    (
                        (beamResult.hitLifeBlock.creature.HeartMode() && !lifeBlockData.AllowAttachment)
                    )
                ) {
                    return false;
                }


                // Repeats the preview's overlap check, so an overlapping placement is refused here
                // as well.
                var structureHelper = cursor.GetComponentInChildren<LifeBlockStructureHelper>();
                if (structureHelper != null) {
                    var placementAllowed = structureHelper.CheckCollisions(target, true, lifeBlockData);
                    if (!placementAllowed) {
                        return false;
                    }
                }
                var orientation = LifeBlockModel.OrientationForVector(target.GetPlaneBlock().transform.InverseTransformDirection(cursor.transform.forward));
                cursorLocalPositionInBlockBody = cursor.transform.position;

                App.GlobalRPC.CreatureAddLifeBlock(target.controller.Entity.NetworkedObject.NetworkedId, target.GetPlaneBlock().Model.index, lifeBlockData.HashId, (int)orientation, cursorLocalPositionInBlockBody, 0);

                rotationAroundZOrientation = 0;
                
                TrackLifeblockAdded();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a "lifeblockAdded" event with the block name and the player's steam id. It then
        /// counts either a structure or a lifeblock placement, never both.
        /// </summary>
        void TrackLifeblockAdded() {
            var properties = new Dictionary<string, object> {  { "lifeblock", lifeBlockData.Name }, { "steamID", Analytics.steamID }  };
            Analytics.Track("lifeblockAdded", properties);
            
            if (lifeBlockData.IsStructure) {
                PlayerStateTracker.AddActivity(PlayerStateTracker.ActionCategories.StructuresPlaced);
            }
            else {
                PlayerStateTracker.AddActivity(PlayerStateTracker.ActionCategories.LifeblocksPlaced);
            }
        }

        /// <summary>
        /// The plane and the heart can never be removed. Any other hit block of `target` is sent to
        /// the server by index.
        /// </summary>
        public bool RemoveCast(Creature target) {
            var beamResult = this.CastToCreature(target);
            if (beamResult.hitCreature) {

                if (beamResult.hitLifeBlock.Model.Data.HashId == LifeblockFactory.StructurePlaneID || beamResult.hitLifeBlock.Model.Data.HashId == LifeblockFactory.HeartID) {
                    return false;
                }

                App.GlobalRPC.CreatureRemoveLifeBlock(target.controller.Entity.NetworkedObject.NetworkedId, beamResult.hitLifeBlock.Model.index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Casts 100 units from the main camera along its forward. `RaycastAll` returns hits in no
        /// set order, so they are sorted by distance and only the nearest one is considered. A
        /// nearer object that is not part of `target`, or that has no parent, makes the result a
        /// miss. An empty hit list is also a miss.
        /// </summary>
        public BeamResult CastToCreature(Creature target) {
            BeamResult beamResult = new BeamResult();
            beamResult.hitCreature = false;

            Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
  
            RaycastHit[] hits = null;

            hits = Physics.RaycastAll(ray.origin, ray.direction, 100, creatureMask);
            
            List<RaycastHit> raycastHits = new List<RaycastHit>();
            raycastHits.AddRange(hits);
            raycastHits.Sort(delegate(RaycastHit t1, RaycastHit t2) { return t1.distance.CompareTo(t2.distance); });

            // Writes the sorted list back into the same array. Both have the same length, so every
            // slot is replaced.
            raycastHits.CopyTo(hits);
            if (hits.Length > 0) {
                var hit = hits[0];
                if (hit.collider.gameObject.transform.parent != null) {
                    var lifeBlock = hit.collider.gameObject.GetComponentInParent<LifeBlock>();
                    if (lifeBlock != null) {
                        if (lifeBlock.creature == target) {
                            beamResult.hitLifeBlock = lifeBlock;
                            beamResult.hit = hit;
                            beamResult.hitCreature = true;
                        }
                    }
                }
            }

            return beamResult;
        }
        
        // Same as above but a different object...
        BeamResult CastToCreatureStructure(Creature target) {
            BeamResult beamResult = new BeamResult();
            beamResult.hitCreature = false;

            Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
            RaycastHit[] hits = null;

            hits = Physics.RaycastAll(ray.origin, ray.direction, 100, structureMask);

            List<RaycastHit> raycastHits = new List<RaycastHit>();
            raycastHits.AddRange(hits);
            raycastHits.Sort(delegate(RaycastHit t1, RaycastHit t2) { return t1.distance.CompareTo(t2.distance); });
            raycastHits.CopyTo(hits);

            if (hits.Length > 0) {
                var hit = hits[0];

                var lifeBlock = hit.collider.gameObject.GetComponentInParent<LifeBlock>();

                beamResult.hitLifeBlock = lifeBlock;
                beamResult.hit = hit;
                beamResult.hitCreature = true;
            }

            return beamResult;
        }
    }
}
