/*
 * Derives four text codes for a creature by walking its block tree depth-first, root before
 * children, and collecting each block's numbers into four lists. BuildClassification then turns
 * the lists into strings. Kingdom is a sum, phylem the sorted set of distinct ids, family the ids
 * in walk order with repeated neighbours merged, and species every id in walk order. A static
 * table counts how many builds produced each family code.
 */
using jalbevik.creatures.lifeblock;
using System.Collections.Generic;

namespace jalbevik.creatures.lifeblock {

    public class CreatureClassification {

        private List<int> kingdomHelper;
        private List<int> phylemHelper;
        private List<int> familyHelper;
        private List<int> speciesHelper;

        /// <summary>
        /// Shared by every instance and never cleared here, so each BuildClassification call adds
        /// one to its family's count, including repeat builds of the same creature.
        /// </summary>
        private static Dictionary<string, int> speciesInFamily = new Dictionary<string, int>();

        private string kingdomHash;
        private string phylemHash;
        private string familyHash;
        private string speciesHash;

        public static Dictionary<string, int> SpeciesInFamily { get { return speciesInFamily; } }

        public string KingdomHash { get { return kingdomHash; } }
        public string PhylemHash { get { return phylemHash; } }
        public string FamilyHash { get { return familyHash; } }
        public string SpeciesHash { get { return speciesHash; } }

        /// <summary>
        /// Example: blocks with HashId 3, 3, 1, 3 give phylem "13", family "313" and species
        /// "3313", and KingdomHash values 1, 2, 1 give kingdom "4".
        /// </summary>
        public void BuildClassification(LifeBlockModel root) {
            ClearData();
            BuildClassificationRecurrsively(root);
            int kingdomHash = 0;
            for (int i = 0; i < kingdomHelper.Count; i++) {
                kingdomHash += kingdomHelper[i];
            }
            this.kingdomHash = kingdomHash.ToString();

            // Sorting makes the phylem code independent of where the blocks sit in the tree.
            phylemHelper.Sort((i1, i2) => i1.CompareTo(i2));
            for (int i = 0; i < phylemHelper.Count; i++) {
                phylemHash += phylemHelper[i];
            }
            for (int i = 0; i < familyHelper.Count; i++) {
                familyHash += familyHelper[i];
            }

            if (!speciesInFamily.ContainsKey(familyHash))
                speciesInFamily.Add(familyHash, 0);

            speciesInFamily[familyHash] += 1;

            for (int i = 0; i < speciesHelper.Count; i++) {
                speciesHash += speciesHelper[i];
            }
        }

        private void ClearData() {
            kingdomHelper = new List<int>();
            phylemHelper = new List<int>();
            familyHelper = new List<int>();
            speciesHelper = new List<int>();
            kingdomHash = phylemHash = familyHash = speciesHash = string.Empty;
        }

        private void BuildClassificationRecurrsively(LifeBlockModel root) {
            AddBlock(root.Data);
            foreach (LifeBlockModel child in root.Children) {
                BuildClassificationRecurrsively(child);
            }
        }

        private void AddBlock(LifeBlockData data) {
            // Blocks whose KingdomHash is 4 are left out of all four codes.
            if (data.KingdomHash == 4) {
                return;
            }
            kingdomHelper.Add(data.KingdomHash);
            if (!phylemHelper.Contains(data.HashId)) {
                phylemHelper.Add(data.HashId);
            }

            // Only the last id added is compared, so an id met again after a different one is
            // added again.
            if (familyHelper.Count > 0) {
                if (familyHelper[familyHelper.Count - 1] != data.HashId) {
                    familyHelper.Add(data.HashId);
                }
            } else {
                familyHelper.Add(data.HashId);
            }
            speciesHelper.Add(data.HashId);
        }
    }
}
