/*
 * Updates every registered AttachableManager from one endless coroutine, spreading the list across
 * fixed steps in groups of seven. Managers at LOD 2 update only on every third pass. Each update
 * gets a multiplier based on how many fixed steps the previous pass took.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using com.jalbevik.practicalik;
using System;


namespace com.jalbevik.practicalik
{
    public class AMManager : MonoBehaviour
    {
        /// <summary>
        /// Number of fixed steps the previous full pass yielded for; it feeds the multiplier passed
        /// to SelfUpdate.
        /// </summary>
        private int lastNumberOfYeilds;

        public static AMManager instance;

        public int NumOfManagers;

        List<AttachableManager> managers;
		
		int currentIndex = 0;

       

		
        void Awake()
        {
            // Holds whichever AMManager woke last.
            instance = this;
            managers = new List<AttachableManager>();
			StartCoroutine("FixedUpdateStaggered");

        }

        void Start()
        {
   
        }


        public void AddManager(AttachableManager manager)
        {

            managers.Add(manager);

        }

        public void RemoveManager(AttachableManager manager)
        {
            managers.Remove(manager);
        }

        IEnumerator FixedUpdateStaggered()
        {
            while (true)
            {

                int count = managers.Count;
                int c = 0;
				// Works on a copy, so managers added or removed during the yields don't change
				// this pass.
				AttachableManager[] localList = new AttachableManager[count];
				managers.CopyTo(localList);
				bool yeilded = false;
				int numberOfYeilds= 0;
				for (int i =0; i < count; i++)
				{
					
					
					if(localList[i].LOD == 2)
					{
						localList[i].LODStep++;
						if(localList[i].LODStep > 2) //Every 3 frames updates
						{
							localList[i].LODStep = 0;
							// Example: if the last pass yielded twice, ordinary managers get 1 + 2
							// = 3, and LOD 2 managers, updated every third pass, get 3 * 3 = 9.
							localList[i].SelfUpdate(3 * (1 + lastNumberOfYeilds));
						}
							
					}
					else
					{
						localList[i].SelfUpdate(1+ lastNumberOfYeilds);
					}
					
					c+=1;
				    // c passes 6 on the seventh manager, so seven managers run per fixed step.
				    // With 20 managers it yields after the 7th and 14th, and the last 6 share a
				    // step with the start of the next pass.
				    if(c > 6)
					{
						c=0;
						yeilded = true;
						numberOfYeilds+=1;
						yield return new WaitForFixedUpdate();
					}			
				}
				lastNumberOfYeilds = numberOfYeilds;
				// A pass that never yielded, with seven managers or fewer, still waits one fixed
				// step so the loop cannot spin within a single frame.
				if(!yeilded){yield return new WaitForFixedUpdate();}
				
				// Read-only figure, refreshed after each pass.
				NumOfManagers = managers.Count;
            }
        }
    }
}
