#if (UNITY_EDITOR) 
using UnityEditor;
#endif
using UnityEngine;

namespace Gaia
{
    /// <summary>
    /// Components with a fitness
    /// </summary>
    public interface IFitness
    {
        /// <summary>
        /// Whether we have a fitness component
        /// </summary>
        /// <returns></returns>
        bool HasFitness();

        /// <summary>
        /// Get fitness
        /// </summary>
        ///<param name="spawnInfo"></param>
        /// <returns></returns>
        float GetFitness(ref SpawnInfo spawnInfo);
    }


    /// <summary>
    /// Components with a location
    /// </summary>
    public interface ILocation
    {
        /// <summary>
        /// Whether we have a location component
        /// </summary>
        /// <returns></returns>
        bool HasLocation();

        /// <summary>
        /// Get the location for a game object
        /// </summary>
        /// <param name="startLocation">The start location</param>
        /// <param name="spawner"></param>
        /// <returns></returns>
        Vector3 GetLocation(Vector3 startLocation, ref Spawner spawner);
    }

    /// <summary>
    /// Components with a completion
    /// </summary>
    public interface ICompletion
    {
        /// <summary>
        /// Whether we have a completion component
        /// </summary>
        /// <returns></returns>
        bool HasCompletion();

        /// <summary>
        /// Get the completion for a game object
        /// </summary>
        /// <param name="spawner"></param>
        /// <returns></returns>
        float GetCompletion(ref Spawner spawner);
    }

    /// <summary>
    /// Components that can spawn
    /// </summary>
    public interface ISpawn
    {
        /// <summary>
        /// Whether we have a spawn component
        /// </summary>
        /// <returns></returns>
        bool HasSpawn();

        /// <summary>
        /// Tryt to spawn a species from 
        /// this spawn component
        /// </summary>
        /// <param name="spawnInfo"></param>
        /// <returns></returns>
        SpawnInstance Spawn(ref SpawnInfo spawnInfo);
    }
}
