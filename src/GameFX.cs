/*
 * Spawns and moves combat visuals: projectiles, grenades, muzzle flashes and particle effects.
 * Fire calls add Proj or Gren records to lists on the singleton, and Update advances them every
 * frame. Projectiles move from start to end over a time set by distance and speed, while grenades
 * count down a timer. When a grenade's timer runs out, the server spawns its explosion and calls
 * GameController.Detonation, and every instance destroys the grenade object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameFX : MonoBehaviour
{
	static GameFX inst;
	public static GameFX instance
	{
		get
		{
			return inst;
		}
	}

	/// <summary>
	/// Live projectiles and grenades, walked backwards each frame so that entries can be removed
	/// inside the loop.
	/// </summary>
	public List<Proj> projectiles = new List<Proj>();
	public List<Gren> grenades = new List<Gren>();
	/// <summary>
	/// Effect prefabs are indexed by enum value minus one, and projectile prefabs by prefabID.
	/// </summary>
	public List<Transform> prefabBurnFX;
	public List<Transform> prefabFX;
	public List<Transform> prefabProjectiles;
	public Transform prefabMuzzle;	

	/// <summary>
	/// Units per second of unscaled time; for example a 250-unit shot takes 0.5 s.
	/// </summary>
	public const float BulletSpeed = 500;

	void Awake()
	{
		inst = this;
	}

	/// <summary>
	/// Queues a visual projectile and shows a muzzle flash; the overload below that takes hit data
	/// queues one without a flash.
	/// </summary>
	public static void FireProjectile(Transform barrel, Vector3 start, Vector3 end, Quaternion rotation, int prefabID, VFXType impactFX = VFXType.None)
	{
		instance.projectiles.Add(new Proj(start, end, rotation, impactFX, instance.prefabProjectiles[prefabID], BulletSpeed));
		instance.StartCoroutine(ShowMuzzleFlash(barrel));
	}

	public static void FireProjectile(Transform barrel, Vector3 start, Vector3 end, Quaternion rotation, int prefabID, CharacterLive hitChar, CharacterLive frmChar, float hitDamage, VFXType impactFX = VFXType.None)
	{
		instance.projectiles.Add(new Proj(start, end, rotation, impactFX, instance.prefabProjectiles[prefabID], hitChar, frmChar, hitDamage, BulletSpeed));
	}

	/// <summary>
	/// Coroutine that places the muzzle prefab at the barrel and destroys it after a 0.02f delay.
	/// </summary>
	public static IEnumerator ShowMuzzleFlash(Transform barrel)
	{
		Transform t = Instantiate(instance.prefabMuzzle);
		t.position = barrel.position;
		t.rotation = barrel.rotation;

		yield return 0.02f.WaitFor();

		Destroy(t.gameObject);
	}

	public static void FireGrenade(Vector3 start, Vector3 vel, Grenade ammo, int fromCUID, float timer = 3.5f, VFXType impactFX = VFXType.Explosion)
	{
		// The server instantiates a plain element cube and clients use the ammo's resource prefab.
		// The prefab needs a Rigidbody, which is made non-kinematic so that physics carries it at
		// vel.
		Transform prefab = GameController.instance.prefabElementCube;
		if (!GameNetworkManager.IsServer)
		{
			prefab = GameResources.Prefabs[ammo.resourceID].prefab;
		}

		Transform t = Instantiate(prefab);
		Rigidbody r = t.GetComponent<Rigidbody>();
		t.position = start;
		r.isKinematic = false;
		r.velocity = vel;
		instance.grenades.Add(new Gren(timer, t, impactFX, ammo, fromCUID));
	}

	public static Transform SpawnBurnFX(BurnType t, float scale)
	{
		// Enum value 1 maps to element 0 of the prefab list.
		Transform fx = Instantiate(instance.prefabBurnFX[(int)t - 1]);
		ParticleFX c = fx.GetComponent<ParticleFX>();
		c.scaleTo(scale);
		return fx;
	}

	public static Transform SpawnFX(VFXType t, Vector3 pos, float scale)
	{
		Transform fx = SpawnFX(t, pos);
		ParticleFX c = fx.GetComponent<ParticleFX>();
		c.scaleTo(scale);
		return fx;
	}

	public static Transform SpawnFX(VFXType t, Vector3 pos, Quaternion rot, float scale)
	{
		Transform fx = SpawnFX(t, pos, rot);
		ParticleFX c = fx.GetComponent<ParticleFX>();
		c.scaleTo(scale);
		return fx;
	}

	public static Transform SpawnFX(VFXType t, Vector3 pos, Quaternion rot)
	{
		Transform fx = SpawnFX(t, pos);
		fx.rotation = rot;
		return fx;
	}

	public static Transform SpawnFX(VFXType t, Vector3 pos)
	{
		Transform fx = Instantiate(instance.prefabFX[(int)t - 1]);
		fx.position = pos;
		return fx;
	}

	void Update()
	{
		tickProjectiles();
		tickGrenades();
	}

	void tickGrenades()
	{
		for (int i = grenades.Count - 1; i > -1; i--)
		{
			Gren g = grenades[i];

			// Above 1 means the timer has run out; for example 3.6 s into a 3.5 s timer gives
			// about 1.03.
			if (g.percentageCompleted > 1)
			{

				// Only the server spawns the explosion effect and applies Detonation; clients just
				// remove their copy.
				if (GameNetworkManager.IsServer)
				{
					if (g.explosionFX != VFXType.None)
					{
						SpawnFX(g.explosionFX, g.grenade.position, 0.75f);
					}

					GameController.Detonation(g);
				}

				Destroy(g.grenade.gameObject);
				grenades.Remove(g);
			}
			else
			{
				g.tick();
			}
		}
	}

	void tickProjectiles()
	{
		for (int i = projectiles.Count - 1; i > -1; i--)
		{
			Proj p = projectiles[i];

			// The Transform is created on the first frame the projectile is processed, at start
			// and facing the firing rotation.
			if (!p.projectile)
			{
				p.projectile = Instantiate(p.prefab);
				p.projectile.position = p.start;
				p.projectile.rotation = p.rot;

				// if the impact is behind us, drop the projectile
				Vector3 dir = (p.end - p.start).normalized;
				// A negative dot product means end lies behind the forward direction of the firing
				// rotation.
				float dot = Vector3.Dot(dir, p.rot * Vector3.forward);
				
				if (dot < 0.0f)
				{
					projectiles.Remove(p);
					destroyProjectile(p);
				}
			}

			// Being within 1 unit of end counts as arrival; the projectile is removed and its
			// impact effect spawned.
			if (p.projectile.position.IsApprox(p.end, 1.0f))
			{
				projectiles.Remove(p);
				destroyProjectile(p);
				continue;
			}

			p.tick();

			// Vector3.Lerp clamps at end once percentageCompleted passes 1, so the arrival check
			// catches it on the next frame.
			p.projectile.position = Vector3.Lerp(p.start, p.end, p.percentageCompleted);
		}
	}

	/// <summary>
	/// Destroys the object if it was created, spawns the impact effect at end facing rot, and plays
	/// the ricochet sound for Dust. The list removal here finds nothing when the caller has already
	/// removed the entry.
	/// </summary>
	void destroyProjectile(Proj proj)
	{
		if (proj.projectile)
		{
			Destroy(proj.projectile.gameObject);
		}

		if (proj.impactFX != VFXType.None)
		{
			SpawnFX(proj.impactFX, proj.end, proj.rot);

			switch (proj.impactFX)
			{
				case VFXType.Dust:
					GameNetworkManager.NetPlay((int)GameSFX.Type.ImpactRico, -1, 1.0f, 200, proj.end);
					break;
			}
		}

		projectiles.Remove(proj);
	}
}

[System.Serializable]
public class Gren
{
	/// <summary>
	/// Times use Time.unscaledTime, so the countdown ignores Time.timeScale; percentageCompleted is
	/// elapsed time divided by _time and changes only in tick.
	/// </summary>
	float _time;
	float _timeStartedLerping;
	public Transform grenade;
	public float percentageCompleted;
	public VFXType explosionFX;
	public Grenade ammo;
	public int fromCUID;

	public Gren(float timer, Transform t, VFXType fx, Grenade a, int CUID)
	{
		_timeStartedLerping = Time.unscaledTime;
		grenade = t;
		ammo = a;
		fromCUID = CUID;
		_time = timer;
		explosionFX = fx;
	}

    public Vector3 position
	{
		get
		{
			return grenade.position;
		}
	}
	
	public void tick()
	{
		float timeSinceStarted = Time.unscaledTime - _timeStartedLerping;
		percentageCompleted = timeSinceStarted / _time;		
	}
}

[System.Serializable]
public class Proj
{
	float _time;
	float _timeStartedLerping;
	public Vector3 start;
	public Vector3 end;
	public Quaternion rot;
	public Transform prefab;
	public Transform projectile;
	public float percentageCompleted;
	public VFXType impactFX;

	public Proj(Vector3 _start, Vector3 _end, Quaternion _rotation, VFXType _vfx, Transform _prefab, float _speed = 350.0f)
	{
		_timeStartedLerping = Time.unscaledTime;
		start = _start;
		end = _end;
		rot = _rotation;
		impactFX = _vfx;
		prefab = _prefab;
		// Flight time is distance divided by speed; for example 100 units at 500 gives 0.2 s.
		_time = Vector3.Distance(_start, _end) / _speed;
	}

	public Proj(Vector3 _start, Vector3 _end, Quaternion _rotation, VFXType _vfx, Transform _prefab, CharacterLive _hitChar, CharacterLive _frmChar, float _hitDamage, float _speed = 350.0f)
	{
		_timeStartedLerping = Time.unscaledTime;
		start = _start;
		end = _end;
		rot = _rotation;
		impactFX = _vfx;
		prefab = _prefab;
		_time = Vector3.Distance(_start, _end) / _speed;
	}
	
	public void tick()
	{
		float timeSinceStarted = Time.unscaledTime - _timeStartedLerping;
		percentageCompleted = timeSinceStarted / _time;
	}
}
