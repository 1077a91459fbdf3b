using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaNix.Word.BusinessLogic
{
    /// <summary>
    /// Ids come from Random.Next, so they are non-negative and below int.MaxValue.
    /// </summary>
    public class RandomIdGenerator
    {
        private readonly Random _rand;

        public RandomIdGenerator()
        {
            _rand = new Random();
        }

        /// <summary>
        /// Generate random control ids.
        /// </summary>
        /// <param name="controlCount">Count of control id to generate.</param>
        /// <param name="existingIDs">Checks in all the repository for generated id.</param>
        /// <returns>List of control ids.</returns>
        public List<int> GenerateControlIDs(int controlCount, List<long> existingIDs)
        {
            var controlIds = new List<int>();
            // Each new id is redrawn until it clashes neither with ids drawn in this call nor with
            // existingIDs.
            for (var id = 1; id <= controlCount; id++)
            {
                var rand = _rand.Next();
                // Neither list is deduplicated in advance; with a zero or negative controlCount an
                // empty list is returned.
                while (CheckId(controlIds, rand) || CheckId(existingIDs, rand))
                {
                    rand = _rand.Next();
                }
                controlIds.Add(rand);
            }
            return controlIds;
        }

        /// <summary>
        /// Checks duplicate control id with list of controlIds.
        /// </summary>
        /// <param name="controlIds">List to check.</param>
        /// <param name="rand">control id.</param>
        /// <returns>True if found duplified.</returns>
        private bool CheckId(List<int> controlIds, long rand)
        {
            return controlIds.Any(id => id == rand);
        }

        /// <summary>
        /// Checks duplicate control id with list of controlIds.
        /// </summary>
        /// <param name="existingIds">List to check.</param>
        /// <param name="rand">control id.</param>
        /// <returns>True if found duplified.</returns>
        private bool CheckId(List<long> existingIds, long rand)
        {
            return existingIds.Any(id => id == rand);
        }
    }
}
