/*
 * Creates one object pool per ParticleType during Awake, keyed by the enum member's name.
 * SpawnParticle takes an instance from that pool and places it. RemoveAfterTime later hands pooled
 * instances back.
 */
using UnityEngine;
using jalbevik.creatures.entity;
using jalbevik.creatures.util.resourcePool;

namespace jalbevik.creatures.client{
public class ParticleSpawner : MonoBehaviour {

	static public ParticleSpawner instance;
	public GameObject dustPrefab;
	public GameObject dustDarkPrefab;
	public GameObject smallDustPrefab;
	public GameObject magicDustPrefab;
	public GameObject fruitExplosionPrefab;
	public GameObject fruitShardPrefab;
	public GameObject firePrefab;
	public GameObject lanternExplosionPrefab;
	public GameObject bucketWaterPrefab;
	public GameObject waterSplashPrefab;

	public enum ParticleType{
		Dust,
		DustDark,
		SmallDust,
		MagicDust,
		FruitExplosion,
		FruitShard,
		Fire,
		LanternExplosion,
		BucketWaterSplash,
		WaterSplash
	};

	void Awake() {
		// Only the first Awake builds the pools, so a second spawner does not create duplicate
		// pools.
		if (!instance) {
			instance = FindObjectOfType(typeof(ParticleSpawner)) as jalbevik.creatures.client.ParticleSpawner;
			// The bound 10 must equal the number of ParticleType members. Adding a type without
			// raising it leaves that type without a pool.
			for (int i =0 ; i <10; i++) {
				ParticleType type = (ParticleType)i;
				App.Pool.CreatePoolFromPrefab(type.ToString(), Particle(type), 50);
			}
		}
	}
	GameObject Particle(ParticleType type) {
		switch (type) {
			case ParticleType.Dust: return dustPrefab;
			case ParticleType.DustDark: return dustDarkPrefab;
			case ParticleType.SmallDust: return smallDustPrefab;
			case ParticleType.MagicDust: return magicDustPrefab;
			case ParticleType.FruitExplosion: return fruitExplosionPrefab;
			case ParticleType.FruitShard: return fruitShardPrefab;
			case ParticleType.Fire: return firePrefab;
			case ParticleType.LanternExplosion: return lanternExplosionPrefab;
			case ParticleType.BucketWaterSplash: return bucketWaterPrefab;
			case ParticleType.WaterSplash: return waterSplashPrefab;
			// Unmatched values fall back to the dust prefab.
			default: return dustPrefab;
		}
	}
	public GameObject SpawnParticle(ParticleType type, Vector3 position, Vector3 normal) {
		// The rotation is built directly from the normal's components, with x and z swapped, x
		// negated and w fixed at 1.
		Quaternion rot = new Quaternion(normal.z, normal.y, -normal.x, 1);
		// The key must equal the name used in Awake, which is type.ToString().
		GameObject go = App.Pool.GetPrefab(type.ToString());
		go.transform.position = position;
		go.transform.rotation = rot;

		return go;
	}

	public GameObject SpawnParticle(ParticleType type, Vector3 position, Quaternion rotation) {
		GameObject go = App.Pool.GetPrefab(type.ToString());
		go.transform.position = position;
		go.transform.rotation = rotation;

		return go;
	}
}
}
