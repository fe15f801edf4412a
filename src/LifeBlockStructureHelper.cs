/*
 * Tests a block being placed against other LifeBlocks and decides what is shown. Each fragment is
 * probed with a small overlap sphere, and overlapping fragments are hidden. The block's renderers
 * and its sibling "Highlight" renderer are switched to match the result. CheckCases then rebuilds
 * MapMask from the fragments still active: it hides side fragments the creature's structure map
 * cannot support and records their world positions. MapMask is rebuilt on every call except one
 * that returns false, which leaves the previous contents in place.
 */
using UnityEngine;
using System.Collections.Generic;
using jalbevik.creatures;
using jalbevik.creatures.lifeblock;

public class LifeBlockStructureHelper : MonoBehaviour {

    public GameObject[] Fragments;
    /// <summary>
    /// World positions of cells hidden by CheckCases. It is replaced on each CheckCases run and can
    /// hold the same point more than once.
    /// </summary>
    public List<Vector3> MapMask;
    public MeshRenderer SecondaryRenderer;

    /// <summary>
    /// When false, any overlap rejects the placement outright instead of leaving the
    /// non-overlapping fragments standing.
    /// </summary>
    public bool AllowFracture = true;

	/// <summary>
	/// Returns false only when a fragment overlaps another block and AllowFracture is off. A clear
	/// placement and a fractured one both return true. With geneBeam set, the Highlight renderer is
	/// also switched on at the start, and this collider stays enabled after a fracture.
	/// </summary>
	public bool CheckCollisions(Creature creature, bool geneBeam = false, LifeBlockData data = null)
    {
        if(!geneBeam)
        {
			GetComponent<MeshRenderer> ().enabled = true;
			if (SecondaryRenderer != null) {
				SecondaryRenderer.enabled = true;
			}
		}
        else
        {
            GetComponent<MeshRenderer>().enabled = true;
            if (SecondaryRenderer != null)
            {
                SecondaryRenderer.enabled = true;
            }
			if (transform.parent.FindChild ("Highlight") != null) {
				transform.parent.FindChild ("Highlight").GetComponent<MeshRenderer> ().enabled = true;
			}
        }

		// All fragments are activated first so each test starts from the same state, whatever an
		// earlier call left behind.
		foreach(GameObject frag in Fragments)
        {
			frag.SetActive (true);
		}
        bool valid = true;
		
		LayerMask mask = LayerMaskExtensions.Create (App.Layers.BlockMove, App.Layers.BlockMoveNoPlacement, App.Layers.FragmentBlock); 
		
		foreach (GameObject frag in Fragments)
        {
			// A collider counts as a clash only if three things hold. Its parent differs from this
			// object's parent, it is not the fragment itself, and its parent carries a LifeBlock
			// other than the fragment's own. Colliders without a LifeBlock parent are ignored.
			Collider[] colliders = Physics.OverlapSphere(frag.transform.position, 0.1f, mask);
			foreach (Collider col in colliders) {
                if(col.transform.parent != transform.parent)
                {
                    if (col.gameObject != frag.gameObject)
                    {
						if(col.transform.parent != null)
                        {
                            if(col.transform.parent.GetComponent<LifeBlock>() != null)
                            {
                                if(col.transform.parent.GetComponent<LifeBlock>() != frag.transform.parent.GetComponent<LifeBlock>())
                                {
									// The hidden fragment drops out of CheckCases, which only
									// collects active fragments.
									frag.gameObject.SetActive (false);
									valid = false;
								}
							}
						}
					}
				}
			}
		}
		
		// With no clash the whole block is shown and every fragment is hidden. The later
		// CheckCases therefore finds no active fragment and only empties MapMask.
		if (valid) {
			foreach(GameObject frag in Fragments) {
				frag.gameObject.SetActive(false);
			}
            GetComponent<MeshRenderer> ().enabled = true;
			if (SecondaryRenderer != null) {
				SecondaryRenderer.enabled = true;
			}
			if(transform.parent.FindChild("Highlight") != null)
            {
				transform.parent.FindChild("Highlight").GetComponent<MeshRenderer>().enabled = false;
			}
		} else {
			GetComponent<MeshRenderer>().enabled = false;
			if(SecondaryRenderer != null)
            {
				SecondaryRenderer.enabled = false;
			}
			// Without fracture the placement is rejected: the mesh is hidden, the Highlight is
			// shown and every fragment is turned off. CheckCases is skipped.
			if(!AllowFracture)
            {
				if(transform.parent.FindChild("Highlight") != null)
                {
					transform.parent.FindChild("Highlight").GetComponent<MeshRenderer>().enabled = true;
				}
				foreach(GameObject frag in Fragments)
                {
					frag.gameObject.SetActive(false);
				}
				return false;
			}
            // With fracture allowed, the fragments still active after the loop become the visible
            // remains of the block.
            if(!geneBeam)
            {
				GetComponent<Collider>().enabled = false;
			}
        }
        CheckCases (data, creature);

		return true;
	}
	
	/// <summary>
	/// Works on cells at -1, 0 and 1 around the block's centre. On each of three axis lines through
	/// the centre, a missing centre cell means each side cell is kept only if the structure map has
	/// a block two cells further out. Example: with (0,0,0) missing and nothing at (2,0,0), the
	/// fragment at (1,0,0) is hidden and its world point is added to MapMask.
	/// </summary>
	void CheckCases(LifeBlockData data, Creature creature)
    {
		MapMask = new List<Vector3>();
        // When no data is passed, the parent LifeBlock's model data is used.
        if(data == null) {
            data = transform.parent.GetComponent<LifeBlock>().Model.Data;
		}
		Dictionary<string, GameObject> activeFrags = new Dictionary<string, GameObject>();
		foreach(GameObject frag in Fragments) {
			if(frag.gameObject.activeInHierarchy) {
				// Keys are rounded local positions such as "-1,0,1". Whole-number floats print
				// without decimals, so they match the integer-built keys below. If two active
				// fragments round to the same cell, Add throws.
				string key = Mathf.Round(frag.transform.localPosition.x) + "," + Mathf.Round(frag.transform.localPosition.y) + "," + Mathf.Round(frag.transform.localPosition.z);
				activeFrags.Add(key, frag);
			}
		}

		// The dictionary is a snapshot. A fragment hidden in one loop still counts as present for
		// the checks in later loops.
		if (activeFrags.Values.Count > 0)
        {
            List<Vector3> vectors = new List<Vector3>();
            // Judges cells (±1, y, 0) by the map two cells out along x in the same row. Cells with
            // both y and z non-zero are never hidden by this method.
            for (int y = -1; y < 2; y++)
            {
                if (!activeFrags.ContainsKey(0 + "," + y + "," + 0))
                {
                    LifeBlockModel check = null;
                    Vector3 checkPos = Vector3.zero;

                    int xCheck = -2;
                    checkPos = transform.parent.TransformPoint(new Vector3(xCheck, y, 0));
                    check = creature.GetStructureBlockFromMap(checkPos);
                    if (check == null)
                    {
                        if (activeFrags.ContainsKey(-1 + "," + y + "," + 0))
                        {
                            activeFrags[-1 + "," + y + "," + 0].SetActive(false);
                        }
                        MapMask.Add(transform.parent.TransformPoint(new Vector3(-1, y, 0)));
                    }
                    xCheck = 2;
                    checkPos = transform.parent.TransformPoint(new Vector3(xCheck, y, 0));
                    if (creature.GetStructureBlockFromMap(checkPos) == null)
                    {
                        if (activeFrags.ContainsKey(1 + "," + y + "," + 0))
                        {
                            activeFrags[1 + "," + y + "," + 0].SetActive(false);
                        }
                        MapMask.Add(transform.parent.TransformPoint(new Vector3(1, y, 0)));
                    }
                }
            }

            // Same check along z: cells (x, 0, ±1), judged by the map at (x, 0, ±2).
            for (int x = -1; x < 2; x++)
            {
                if (!activeFrags.ContainsKey(x + "," + 0 + "," + 0))
                {
                    LifeBlockModel check = null;
                    Vector3 checkPos = Vector3.zero;

                    int zCheck = -2;
                    checkPos = transform.parent.TransformPoint(new Vector3(x, 0, zCheck));
                    if (creature.GetStructureBlockFromMap(checkPos) == null)
                    {
                        if (activeFrags.ContainsKey(x + "," + 0 + "," + -1))
                        {
                            activeFrags[x + "," + 0 + "," + -1].SetActive(false);
                        }
                        MapMask.Add(transform.parent.TransformPoint(new Vector3(x, 0, -1)));
                    }
                    zCheck = 2;
                    checkPos = transform.parent.TransformPoint(new Vector3(x, 0, zCheck));
                    vectors.Add(checkPos);
                    if (creature.GetStructureBlockFromMap(checkPos) == null)
                    {
                        if (activeFrags.ContainsKey(x + "," + 0 + "," + 1))
                        {
                            activeFrags[x + "," + 0 + "," + 1].SetActive(false);
                        }
                        MapMask.Add(transform.parent.TransformPoint(new Vector3(x, 0, 1)));
                    }
                }
            }

            // Same check along x: cells (±1, 0, z). When the centre is missing, z = 0 here tests
            // the same points as y = 0 in the first loop, so MapMask can gain duplicates.
            for (int z = -1; z < 2; z++)
            {
                if (!activeFrags.ContainsKey(0 + "," + 0 + "," + z))
                {
                    LifeBlockModel check = null;
                    Vector3 checkPos = Vector3.zero;
                    int xCheck = -2;
                    checkPos = transform.parent.TransformPoint(new Vector3(xCheck, 0, z));
                    if (creature.GetStructureBlockFromMap(checkPos) == null)
                    {
                        if (activeFrags.ContainsKey("-1," + 0 + "," + z))
                        {
                            activeFrags["-1," + 0 + "," + z].SetActive(false);
                        }
                        MapMask.Add(transform.parent.TransformPoint(new Vector3(-1, 0, z)));
                    }
                    xCheck = 2;
                    checkPos = transform.parent.TransformPoint(new Vector3(xCheck, 0, z));
                    vectors.Add(checkPos);
                    if (creature.GetStructureBlockFromMap(checkPos) == null)
                    {
                        if (activeFrags.ContainsKey("1," + 0 + "," + z))
                        {
                            activeFrags["1," + 0 + "," + z].SetActive(false);
                        }
                        MapMask.Add(transform.parent.TransformPoint(new Vector3(1, 0, z)));
                    }
                }
            }
        }
	}
}
