/*
 * Runs a boss bird as a state machine that moves a shared follow-target transform each frame.
 * Update ticks the current BirdState. States hand control back through ChooseSetup, which picks a
 * positioning move, and ChooseAttack, which picks an attack from whether the bird is flying or
 * perched. BirdAnimation's OnFly, OnLand and OnSwim events set the movement state that these
 * choices and the states poll. Attacks wait for a beat flag that is set every eighth bar of the
 * current song. Two fire hits start a final stage with new visuals, alternating laser and fireball
 * attacks, and choices weighted by remaining health.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

public class BirdController : MonoBehaviour, IIntroduction
{
	#region States
	/// <summary>
	/// The controller calls Enter once when switching in, Tick every frame from Update, Exit before
	/// the next state's Enter, and TakeDamage on each hit that is not lethal.
	/// </summary>
	[Serializable]
	private abstract class BirdState
	{
		public abstract void Enter(Transform targetPosition, BirdController controller);
		public abstract void Tick(Transform targetPosition, BirdController controller);
		public abstract void Exit(BirdController controller);
		public abstract void TakeDamage(bool crit, BirdController controller);
	}
	/// <summary>
	/// ChangeState(State) maps these names to the serialized state instances; the intro state has
	/// no name here and is reached only from inside the controller.
	/// </summary>
	public enum State
	{
		Circle,
		Prepare,
		Skim,
		Landing,
		LandWait,
		Dive,
		
		Fireball,
		Laser,
		
		FlyDie,
		LandDie,

		FlyingFireball,
		FlyingLaser
	}
	/// <summary>
	/// Starts as Flying, the first value; only the animator event handlers change it, and states
	/// poll it to learn when takeoff, landing or a dive has finished.
	/// </summary>
	private enum MovementState
	{
		Flying,
		Landed,
		Swimming
	}

	/// <summary>
	/// Circles the target around center; the angle is Time.time / time in radians, so with time 5
	/// one lap takes about 31 s at radius 400 and 100 units up.
	/// </summary>
	[Serializable]
	private class IdleCircle : BirdState
	{
		[SerializeField] private float radius = 400;
		[SerializeField] private float height = 100;
		[SerializeField] private float time = 5;

		public override void Enter(Transform targetPosition, BirdController controller)
		{
			
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			targetPosition.position = controller.center.position +
			                          new Vector3(Mathf.Cos(Time.time / time) * radius, height,
				                          Mathf.Sin(Time.time / time) * radius);
		}

		public override void Exit(BirdController birdController)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			// Any hit ends circling through ChooseSetup, which leads to Landing outside the final
			// stage.
			controller.ChooseSetup();
		}
	}

	[Serializable]
	private class PrepareAttack : BirdState
	{
		[SerializeField] private float distance = 300;
		[SerializeField] private float turnAmount = 50;
		[SerializeField] private float time = 12;

		private float sqrDst;
		private float t;

		private Vector3 pos;
		private Vector3 turnDir;
		private Vector3 initialDir;
		
		/// <summary>
		/// Builds an outward offset along the bird's flattened forward, whose y is chosen so that
		/// initialDir plus pos lands 100 above center at full progress.
		/// </summary>
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			var toAttacker = controller.transform.forward;
			toAttacker.y = 0;
			toAttacker.Normalize();
			sqrDst = distance * distance;
			pos = toAttacker * distance;
			turnDir = Vector3.Cross(toAttacker.normalized, Vector3.up).normalized * turnAmount;
			initialDir = targetPosition.position - controller.center.position;
			pos.y = 100 - initialDir.y;
			t = 0;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			// Advances by frame time, as this runs from Update, so the 12 s duration holds at any
			// frame rate.
			t += Time.deltaTime / time;
			// Crossing with up gives pos turned a quarter turn about the vertical, with zero
			// height and the same horizontal length, which adds a sideways swing.
			var dir = Vector3.Cross(pos, Vector3.up);
			dir.y = 0;
			// sin(tπ + 0.4) starts near 0.39, reaches 1 near t ≈ 0.37 and is clamped to 0 from t ≈
			// 0.87, so the target returns to its starting offset before the attack is chosen.
			var progress = Mathf.Clamp01(Mathf.Sin(t * Mathf.PI + 0.4f));
			targetPosition.position = controller.center.position + initialDir + pos * progress + dir * progress;
			if (t >= 1)
				controller.ChooseAttack();
		}

		public override void Exit(BirdController birdController)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController birdController)
		{
			
		}
	}
	
	/// <summary>
	/// Skims past the attacker, aiming at a point above it that is pushed beyond it so the bird
	/// passes over instead of stopping.
	/// </summary>
	[Serializable]
	private class SkimWater : BirdState
	{
		[SerializeField] private float maxTime = 30;
		[SerializeField] private float distance = 50;
		[SerializeField] private float height = 50;
		[SerializeField] private float followThrough = 50;
		[SerializeField, Space] private float fixDistance = 150;

		private float t;
		private float sqrDst;
		private Vector3 fixedPos;
		private bool isFixed;
		
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			isFixed = false;
			sqrDst = distance * distance;
			t = 0;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			t += Time.deltaTime / maxTime;


			if (!isFixed)
			{
				var target = controller.attacker.position + Vector3.up * this.height;
				var toAttacker = controller.attacker.position - controller.transform.position;
				var dst = toAttacker.magnitude;
				// Dividing by dst makes the push a unit direction: a bird 400 away aims 50 up and
				// 50 past the attacker along its line of approach.
				targetPosition.position = target + followThrough * toAttacker / dst;
			
				// Inside fixDistance the target is frozen relative to center, so the bird commits
				// to its pass; the beak opens for the strike.
				if (dst <= fixDistance)
				{
					isFixed = true;
					controller.animator.SetBeak(true);
					fixedPos = targetPosition.position - controller.center.position;
				}
			}
			else
			{
				targetPosition.position = controller.center.position + fixedPos;
				// A non-positive dot means the attacker is level with or behind the bird's facing,
				// so the pass is over.
				if (Vector3.Dot(controller.transform.forward, controller.attacker.position - controller.transform.position) <= 0)
					controller.ChooseSetup();
			}

			// maxTime caps the state at 30 s whether or not the pass was made.
			if (t >= 1)
				controller.ChooseSetup();
		}

		public override void Exit(BirdController controller)
		{
			controller.animator.SetBeak(false);
		}

		public override void TakeDamage(bool crit, BirdController birdController)
		{
			
		}
	}
	
	/// <summary>
	/// Picks a perch spot, flies to a point above it and lands.
	/// </summary>
	[Serializable]
	private class LandState : BirdState
	{
		[SerializeField] private float landDistance = 100;
		[SerializeField] private float height = 40;
		
		private BirdPerch perch;
		private BirdPerch.Perch p;
		private bool landing;
		
		private float sqrLandDistance;
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			landing = false;
			// The controller picks the perch object, skipping the last one used; the perch then
			// picks a spot from the direction of approach.
			perch = controller.GetBestPerch();
			p = perch.GetBestPerch((perch.transform.position - controller.transform.position).normalized);
			sqrLandDistance = landDistance * landDistance;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			// The hover point stays height above the spot, leaving the last stretch to the landing
			// animation.
			targetPosition.position = p.Position + Vector3.up * height;
			if (!landing)
			{
				var dist = (controller.transform.position - targetPosition.position).sqrMagnitude;
				// Distances are compared squared; the landing flag makes Land and OnLand run only
				// once per visit.
				if (dist <= sqrLandDistance)
				{
					landing = true;
					controller.animator.Land(p, perch);
					perch.OnLand(controller.monster);
				}
			}

			// The animator's OnLand event marks the bird Landed, and only then is an attack
			// chosen.
			if (controller.currentMovement == MovementState.Landed)
				controller.ChooseAttack();
		}

		public override void Exit(BirdController birdController)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController birdController)
		{
			
		}
	}

	[Serializable]
	private class LandWait : BirdState
	{
		/// <summary>
		/// Seconds spent perched before takeoff is requested.
		/// </summary>
		[SerializeField] private float wait = 5;
		
		private float t;
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			t = 0;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			t += Time.deltaTime / wait;
			targetPosition.position = controller.attacker.position;

			// After wait seconds Takeoff is requested every frame until OnFly sets Flying; outside
			// the final stage ChooseSetup then always picks Prepare from this state.
			if (controller.currentMovement == MovementState.Flying)
				controller.ChooseSetup();
			else if (t >= 1)
				controller.animator.Takeoff();
		}

		public override void Exit(BirdController controller)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			// Only critical hits cut the wait short.
			if(crit)
				controller.animator.Takeoff();
		}
	}
	
	/// <summary>
	/// Holds the bird until StartIntroduction sets isEnabled. After that, a perched bird takes off,
	/// and a bird that is not perched starts circling. ChooseAttack returns here while no attacker
	/// is known.
	/// </summary>
	[Serializable]
	private class LandIntro : BirdState
	{
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			if (controller.isEnabled)
			{
				if (controller.currentMovement == MovementState.Landed)
				{
					controller.animator.Takeoff();
				}
				else
				{
					controller.ChangeState(State.Circle);
				}
			}
		}

		public override void Exit(BirdController controller)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			if(crit)
				controller.animator.Takeoff();
		}
	}
	
	[Serializable]
	private class FireballState : BirdState
	{
		[SerializeField] private float attackDelay = 0.5f;
		[SerializeField] private int attackAmount = 12;
		private int amount;
		private float t;

		private int fired;

		private bool started;
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			fired = 0;
			t = 0;
			// Lower health gives more shots, 12 / max(0.25, 2·health): full health gives 6, half
			// gives 12, and 0.125 or less gives 48.
			amount = (int)(attackAmount / Mathf.Max(0.25f, controller.monster.HealthFraction * 2));
			controller.animator.SetBeak(true);

			started = false;
			// Clearing beat makes the volley wait for the next eighth bar instead of using one
			// left over from earlier.
			controller.beat = false;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			if (!started && controller.beat)
			{
				started = true;
				controller.beat = false;
			}

			targetPosition.position = controller.attacker.position;
			if (started)
			{
				t += Time.deltaTime / attackDelay;
				// One shot every attackDelay seconds; after the last shot the bird takes off and
				// closes its beak.
				if (t >= 1 && fired < amount)
				{
					fired++;
					controller.FireBall();
					t = 0;
					if (fired >= amount)
					{
						controller.animator.Takeoff();
						controller.animator.SetBeak(false);
					}
				}
				else if (controller.currentMovement == MovementState.Flying)
				{
					controller.ChooseSetup();
				}
			}
		}

		public override void Exit(BirdController controller)
		{
			controller.animator.SetBeak(false);
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			if (crit)
			{
				// Marking every shot as fired stops the volley, and the Flying check above then
				// ends the state after takeoff.
				fired = amount;
				controller.animator.Takeoff();
				controller.animator.SetBeak(false);
			}
		}
	}
	
	[Serializable]
	private class FlyingFireballState : BirdState
	{
		[SerializeField] private float attackDelay = 0.5f;
		[SerializeField] private int attackAmount = 12;

		private float t;

		private int fired;
		private bool started;

		public override void Enter(Transform targetPosition, BirdController controller)
		{
			fired = 0;
			t = 0;
			controller.animator.SetBeak(true);
			// The target is set once: 800 units across toward the attacker and 40 above the bird's
			// current height, so the bird flies past while firing.
			var dir = controller.attacker.position - controller.transform.position;
			dir.y = 0;
			dir = dir.normalized * 800;
			dir.y = 40;
			targetPosition.position = controller.transform.position + dir;

			started = false;
			controller.beat = false;
			controller.animator.SetLookOverride(true);
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			if (!started && controller.beat)
			{
				started = true;
				controller.beat = false;
			}

			if (started)
			{
				t += Time.deltaTime / attackDelay;
				
				var dir = controller.attacker.position - controller.transform.position;
				// While firing, the look override keeps the head turned toward the attacker.
				controller.animator.SetLookOverrideDirection(dir, Vector3.up);
				
				if (t >= 1 && fired < attackAmount)
				{
					fired++;
					controller.FireBall();
					t = 0;
					// After attackAmount shots (12 by default) ChooseSetup leaves at once, since
					// the bird is already airborne.
					if (fired >= attackAmount)
					{
						controller.ChooseSetup();
						controller.animator.SetBeak(false);
					}
				}
			}
		}

		public override void Exit(BirdController controller)
		{
			controller.animator.SetLookOverride(false);
			controller.animator.SetBeak(false);
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			if (crit)
			{
				controller.ChooseSetup();
				controller.animator.SetBeak(false);
			}
		}
	}
	
	[Serializable]
	private class LaserState : BirdState
	{
		[SerializeField] private float time = 5;
		[SerializeField] private AnimationCurve moveCurve = AnimationCurve.Linear(0, 0, 1, 1);
		[SerializeField] private float distance = 50;
		
		private float t;
		private int repeats;
		private int amount;
		private bool forward;

		private bool started;
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			controller.animator.SetBeak(true);
			// The number of sweep legs is ceil(min(4, 1 / (2·health))): full health gives 1, 0.3
			// gives 2, and health near zero is capped at 4.
			repeats = Mathf.CeilToInt(Mathf.Min(4, 1 / (controller.monster.HealthFraction * 2)));
			forward = true;
			amount = 0;
			t = 0;

			started = false;
			controller.beat = false;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			if (!started && controller.beat)
			{
				started = true;
				controller.StartLaser();
				controller.beat = false;
			}

			var toAttacker = controller.attacker.position - controller.head.position;
			// The aim point sits beside the attacker, offset perpendicular to the head-to-attacker
			// line by distance times moveCurve(t).
			targetPosition.position = controller.attacker.position + Vector3.Cross(toAttacker, Vector3.up).normalized * distance * moveCurve.Evaluate(t);

			if (started)
			{
				// t goes back and forth between 0 and 1, taking time seconds per leg; each end
				// reached adds one leg to amount.
				if (forward)
				{
					t += Time.deltaTime / time;
					if (t >= 1)
					{
						amount++;
						forward = false;
					}
				}
				else
				{
					t -= Time.deltaTime / time;
					if (t <= 0)
					{
						amount++;
						forward = true;
					}
				}
				controller.SetLaserDirection(targetPosition.position - controller.head.position);

				// After takeoff the bird is Flying, so ChooseSetup takes over and Exit stops the
				// beam.
				if (controller.currentMovement == MovementState.Flying)
				{
					controller.ChooseSetup();
				}
				else if (amount >= repeats && controller.laserGO.activeInHierarchy)
				{
					controller.StopLaser();
					controller.animator.Takeoff();
					controller.animator.SetBeak(false);
				}
			}
		}

		public override void Exit(BirdController controller)
		{
			controller.StopLaser();
			controller.animator.SetBeak(false);
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			if (crit)
			{
				// Forcing amount and t ends the sweep; the Flying check then ends the state once
				// takeoff finishes.
				amount = repeats;
				controller.StopLaser();
				t = 1;
				controller.animator.Takeoff();
				controller.animator.SetBeak(false);
			}
		}
	}
	
	[Serializable]
	private class FlyingLaserState : BirdState
	{
		[SerializeField] private float time = 5;
		[SerializeField] private AnimationCurve moveCurve = AnimationCurve.Linear(0, 0, 1, 1);
		[SerializeField] private float distance = 50;
		
		private float t;
		private int repeats;
		private int amount;
		private bool forward;

		private bool started;
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			controller.animator.SetBeak(true);
			// A single leg: the beam sweeps once from the attacker out to one side, then
			// ChooseSetup leaves.
			repeats = 1;
			forward = true;
			amount = 0;
			t = 0;
			
			var dir = controller.attacker.position - controller.transform.position;
			dir.y = 0;
			// Unlike the flying volley, y = 40 is set after adding the bird's position, so this
			// target sits at world height 40.
			dir = dir.normalized * 800 + controller.transform.position;
			dir.y = 40;
			targetPosition.position = dir;

			started = false;
			controller.beat = false;
			controller.animator.SetLookOverride(true);
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			if (!started && controller.beat)
			{
				started = true;
				controller.StartLaser();
				controller.beat = false;
			}

			var toAttacker = controller.attacker.position - controller.head.position;
			// Flattening keeps the sideways offset horizontal; final is the vector from the head
			// to the aim point, used for both the look and the beam.
			toAttacker.y = 0;
			var final = controller.attacker.position + Vector3.Cross(toAttacker, Vector3.up).normalized * distance * moveCurve.Evaluate(t) -  controller.head.position;
			
			controller.animator.SetLookOverrideDirection(final, Vector3.up);

			if (started)
			{
				if (forward)
				{
					t += Time.deltaTime / time;
					if (t >= 1)
					{
						amount++;
						forward = false;
					}
				}
				else
				{
					t -= Time.deltaTime / time;
					if (t <= 0)
					{
						amount++;
						forward = true;
					}
				}
				controller.SetLaserDirection(final);

				if (amount >= repeats && controller.laserGO.activeInHierarchy)
				{
					controller.ChooseSetup();
				}
			}
		}

		public override void Exit(BirdController controller)
		{
			controller.StopLaser();
			controller.animator.SetBeak(false);
			controller.animator.SetLookOverride(false);
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			if (crit)
			{
				amount = repeats;
				t = 1;
				controller.ChooseSetup();
			}
		}
	}
	
	[Serializable]
	private class DiveState : BirdState
	{
		[SerializeField] private float diveDistance = 200;
		[SerializeField] private float diveHeight = 100;
		[SerializeField] private float maxTime = 15;
		[SerializeField, Space] private float endDistance = 50;
		[SerializeField] private float followThrough = 100;
		
		private float sqrDiveDst;
		private float sqrEndDst;
		private bool dived;
		private float endTime;
		private bool swimming;

		[SerializeField, Space]
		private ParticleSystem splash = null;

		public override void Enter(Transform targetPosition, BirdController controller)
		{
			sqrDiveDst = diveDistance * diveDistance;
			sqrEndDst = endDistance * endDistance;
			// endTime is an absolute time fixed on Enter, so the 15 s limit counts from the start
			// of the approach.
			endTime = Time.time + maxTime;
			dived = false;
			swimming = false;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			if (!dived)
			{
				targetPosition.position = controller.attacker.position + Vector3.up * diveHeight;
				var pos = targetPosition.position - controller.transform.position;
				// The dive starts once the bird is within diveDistance of the point diveHeight
				// above the attacker.
				if (pos.sqrMagnitude <= sqrDiveDst)
				{
					controller.animator.SetBeak(true);
					dived = true;
					controller.animator.Dive();
				}
			}
			else
			{
				// The swimming flag makes this run once after OnSwim; the target then moves
				// followThrough past the attacker along the bird-to-attacker line.
				if (!swimming && controller.currentMovement == MovementState.Swimming)
				{
					controller.animator.SetBeak(false);

					var toAttacker = controller.attacker.position - controller.transform.position;
					targetPosition.position = controller.attacker.position + (toAttacker.normalized) * followThrough;
					swimming = true;
					splash.Play();

				}

				// && binds before ||, so the timeout ends the state even before the bird swims;
				// otherwise the state ends within endDistance of the follow-through point.
				if (swimming && (targetPosition.position - controller.transform.position).sqrMagnitude <= sqrEndDst || Time.time >= endTime)
					controller.ChooseSetup();
			}
		}

		public override void Exit(BirdController controller)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
		}
	}

	[Serializable]
	private class FlyingDeath : BirdState
	{
		public override void Enter(Transform targetPosition, BirdController controller)
		{
			// The target is kept 50 up and 15 ahead of the bird, and Tick refreshes it so it stays
			// ahead as the bird moves.
			targetPosition.position = controller.transform.position + Vector3.up * 50 +
			                          controller.transform.forward * 15;
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			targetPosition.position = controller.transform.position + Vector3.up * 50 +
			                          controller.transform.forward * 15;
		}

		public override void Exit(BirdController controller)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			
		}
	}

	[Serializable]
	private class LandDeath : BirdState
	{
		public override void Enter(Transform targetPosition, BirdController controller)
		{
		}

		public override void Tick(Transform targetPosition, BirdController controller)
		{
			// Each frame the target rises 20 from its own position, so it keeps climbing at 20
			// units per frame.
			targetPosition.position = targetPosition.transform.position + Vector3.up * 20;
		}

		public override void Exit(BirdController controller)
		{
			
		}

		public override void TakeDamage(bool crit, BirdController controller)
		{
			
		}
	}
	#endregion

	/// <summary>
	/// Fire hits needed to start the final stage; Update also writes this many weak-spot entries
	/// each frame.
	/// </summary>
	private const int FireHits = 2;
	//Targets
	[SerializeField] private Transform followPosition;
	[SerializeField] private Transform center;
	/// <summary>
	/// Candidates for GetBestPerch, which records the pick in lastPerch.
	/// </summary>
	[SerializeField] private BirdPerch[] perches;

	//FinalStage Stuff
	[SerializeField] private Material[] fireMaterials;
	[SerializeField] private GameObject[] fireColliders;
	[SerializeField] private GameObject fireCover;
	[SerializeField] private ParticleGroup fireParticles;
	[SerializeField] private GameObject finalStageLight;
	[SerializeField] private Transform head;
	[SerializeField] private PostProcessProfile finalStageColors = null;

	//States
	[Space, Header("States"), SerializeField] private IdleCircle circle = null;
	[SerializeField] private LandIntro intro = null;
	[SerializeField] private PrepareAttack prepare = null;
	[SerializeField] private SkimWater skim = null;
	[SerializeField] private LandState land = null;
	[SerializeField] private LandWait landWait = null;
	[SerializeField] private FireballState fireball = null;
	[SerializeField] private FlyingFireballState flyingFireball = null;
	[SerializeField] private LaserState laser = null;
	[SerializeField] private FlyingLaserState flyingLaser = null;
	[SerializeField] private DiveState dive = null;
	[SerializeField] private FlyingDeath flyDie = null;
	[SerializeField] private LandDeath landDie = null;

	//Song Stuff
	[Space, SerializeField] private CurrentSong currentSong = null;

	//Fireball Stuff
	[Space, SerializeField] private GameObject fireballPrefab = null;
	[SerializeField] private float finalAtmoThick = 1;
	[SerializeField] private float shootSpeed = 50;
	[SerializeField, Range(0, 1)] private float spread = 0.2f;
	[SerializeField] private OneShotData shootAudio;

	//Final stage
	private int weakSpotID = Shader.PropertyToID("_WeakSpots");

	//Laser Stuff
	[Space, SerializeField] private GameObject laserGO;

	[SerializeField] private FlameIsland[] islands;
	[SerializeField] private float finalStorminess = 0.2f;
	
	private GameObjectPool fireballPool;

	private MovementState currentMovement;
	private SeaMonster monster;
	private BirdState currentState;
	private Rigidbody attacker;
	private BirdAnimation animator;

	/// <summary>
	/// Counts fire hits before the final stage; the final stage starts when it reaches FireHits.
	/// </summary>
	private int fireIndex;

	private bool inFinalStage;
	/// <summary>
	/// Flips after each final-stage attack pick, flying or perched, so laser and fireball attacks
	/// alternate.
	/// </summary>
	private bool laserLast;
	
	/// <summary>
	/// -1 means no perch has been used yet, so none is skipped on the first landing.
	/// </summary>
	private int lastPerch = -1;
	/// <summary>
	/// Set by OnBeat and cleared by attack states, both on Enter and when they start.
	/// </summary>
	private bool beat;

	/// <summary>
	/// The time the final stage began, sent to the fire materials as the w of each weak spot.
	/// </summary>
	private float finalTime;

	private Vector4[] weakPositions;

	/// <summary>
	/// Stays false until StartIntroduction is called; LandIntro waits on it.
	/// </summary>
	private bool isEnabled;

	void Start()
	{
		monster = GetComponent<SeaMonster>();
		animator = GetComponent<BirdAnimation>();
		// Moving the target to the bird's parent keeps it from being dragged along as the bird
		// moves.
		followPosition.parent = transform.parent;
		// The bird starts by landing, so the perches must be set before Start.
		ChangeState(State.Landing);
		monster.OnChangeState += OnChangeMonsterState;
		monster.OnTakeDamage += OnTakeDamage;

		animator.OnFly += OnFly;
		animator.OnLand += OnLand;
		animator.OnSwim += OnSwim;

		weakPositions = new Vector4[fireColliders.Length];
		
		fireballPool = new GameObjectPool(fireballPrefab, transform, 12, 16);

		// The fire effect starts off until EnterFinalStage sets _FireAmount to 1.
		foreach (var fireMaterial in fireMaterials)
		{
			fireMaterial.SetFloat("_FireAmount", 0);
		}
	}

	void Update()
	{
		currentState.Tick(followPosition, this);

		if (inFinalStage)
		{
			// Each weak spot is packed as the collider position in xyz and finalTime in w.
			for (var i = 0; i < FireHits; i++)
				weakPositions[i] = new Vector4(fireColliders[i].transform.position.x, fireColliders[i].transform.position.y,
					fireColliders[i].transform.position.z, finalTime);
			
			foreach (var material in fireMaterials)
				material.SetVectorArray(weakSpotID, weakPositions);
		}
		
	}

	private void OnEnable()
	{
		// The beat subscription follows the component's enabled state.
		currentSong.OnBeat += OnBeat;
	}

	private void OnDisable()
	{
		currentSong.OnBeat -= OnBeat;
	}

	public void ChangeState(State state)
	{
		switch (state)
		{
			case State.Circle:
				ChangeState(circle);
				break;
			case State.Prepare:
				ChangeState(prepare);
				break;
			case State.Skim:
				ChangeState(skim);
				break;
			case State.Landing:
				ChangeState(land);
				break;
			case State.LandWait:
				ChangeState(landWait);
				break;
			case State.Fireball:
				ChangeState(fireball);
				break;
			case State.FlyingFireball:
				ChangeState(flyingFireball);
				break;
			case State.Laser:
				ChangeState(laser);
				break;
			case State.FlyingLaser:
				ChangeState(flyingLaser);
				break;
			case State.Dive:
				ChangeState(dive);
				break;
			case State.FlyDie:
				ChangeState(flyDie);
				break;
			case State.LandDie:
				ChangeState(landDie);
				break;
		}
	}

	private void ChangeState(BirdState nextState)
	{
		// The null check covers the first call from Start, when no state is set yet; passing the
		// current state runs its Exit and Enter again.
		currentState?.Exit(this);
		currentState = nextState;
		currentState.Enter(followPosition, this);
	}

	private void OnChangeMonsterState(SeaMonster.MonsterState state, Transform target)
	{
		// attacker stays null until the monster first turns Angry; ChooseAttack sends the bird to
		// the intro state until then.
		if (state == SeaMonster.MonsterState.Angry)
			attacker = target.GetComponent<Rigidbody>();
	}

	private void OnLand()
	{
		currentMovement = MovementState.Landed;
	}

	private void OnFly()
	{
		currentMovement = MovementState.Flying;
	}

	private void OnSwim()
	{
		currentMovement = MovementState.Swimming;
	}

	private void OnTakeDamage(bool crit, DamageData data)
	{
		// Only fire damage before the final stage counts; the second such hit starts the final
		// stage.
		if (!inFinalStage && data.DamageType == DamageType.Fire)
		{
			fireIndex++;
			if (fireIndex == FireHits)
			{
				finalTime = Time.time;
				EnterFinalStage();
			}
		}

		// A lethal hit goes straight to Die and skips the state's own damage reaction.
		if (monster.HealthFraction <= 0)
		{
			Die();
			return;
		}
		
		currentState.TakeDamage(crit, this);
		animator.OpenBeakForSeconds(1.5f);
	}

	private void EnterFinalStage()
	{
		// EnterFinalStage reads attacker to demolish the islands, so an attacker must be set
		// before the final stage starts.
		finalStageLight.SetActive(true);
		fireParticles.Play();
		inFinalStage = true;

		DynamicColourGrading.Instance.SetColours(finalStageColors);
		DynamicColourGrading.Instance.FadeColours();
		WeatherManager.Instance.SetAtmosphericThickness(finalAtmoThick);
		WeatherManager.Instance.OverrideUpdate(2, finalStorminess);

		fireCover.SetActive(true);
		foreach (var material in fireMaterials)
			material.SetFloat("_FireAmount", 1);
		foreach (var col in fireColliders)
			col.SetActive(true);

		foreach(var island in islands)
			island.Demolish(attacker.transform);
		
		// From here the monster takes harpoon damage only and has no weak damage types.
		monster.damageTypes = DamageType.Harpoon;
		monster.weakDamageTypes = DamageType.None;

		MusicManager.Instance.NextSegment();
	}

	private void ChooseSetup()
	{
		if (inFinalStage)
		{
			// In the final stage Prepare is more likely at low health: at 0.3 health about 70% of
			// setups are Prepare.
			if (Random.value > monster.HealthFraction)
				ChangeState(State.Prepare);
			else
				ChangeState(State.Landing);
		}
		else
		{
			// Outside the final stage, leaving a perch leads to Prepare and an attack, while every
			// other state lands again.
			if (currentState == landWait)
				ChangeState(State.Prepare);
			else
				ChangeState(State.Landing);
		}
	}

	private void ChooseAttack()
	{
		if (attacker == null)
		{
			ChangeState(intro);
			return;
		}
		switch (currentMovement)
		{
			case MovementState.Flying:
				if (inFinalStage)
				{
					// Ranged flying attacks need Random.value above health + 0.25: at half health
					// that is 25% of picks, and from 0.75 health up never.
					if ((Random.value - 0.25f) > (monster.HealthFraction))
					{
						if (laserLast)
							ChangeState(State.FlyingFireball);
						else
							ChangeState(State.FlyingLaser);
						laserLast = !laserLast;
					}
					else
					{
						// Otherwise the bird dives about 32% of the time and skims the rest.
						ChangeState(Random.value > 0.68f ? State.Dive : State.Skim);
					}
				}
				else
				{
					ChangeState(Random.value > 0.68f ? State.Dive : State.Skim);
				}
				break;
			case MovementState.Landed:
			{
				if (inFinalStage)
				{
					if (laserLast)
						ChangeState(State.Fireball);
					else
						ChangeState(State.Laser);
					laserLast = !laserLast;
				}
				else
				{
					// Outside the final stage a perched bird only waits and then takes off.
					ChangeState(State.LandWait);
				}
				break;
			}
		}
	}

	private void Die()
	{
		switch (currentMovement)
		{
			case MovementState.Flying:
				ChangeState(flyDie);
				break;
			case MovementState.Landed:
				ChangeState(landDie);
				break;
			// A swimming bird uses the flying death.
			case MovementState.Swimming:
				ChangeState(flyDie);
				break;
		}
	}

	private BirdPerch GetBestPerch()
	{
		var index = -1;
		var best = float.MinValue;
		// Picks the perch most in line with the bird's forward, using the dot product with the
		// unit direction to it, and skips the perch used last time.
		for (var i = 0; i < perches.Length; i++)
		{
			if (i != lastPerch)
			{
				var dot = Vector3.Dot(transform.forward, (perches[i].transform.position - transform.position).normalized);
				if (dot > best)
				{
					index = i;
					best = dot;
				}
			}
		}

		lastPerch = index;
		return perches[index];
	}

	void OnBeat(int bar)
	{
		// Only every eighth bar sets the flag that attack states wait for.
		if (bar % 8 == 0)
			beat = true;
	}

	private void FireBall()
	{
		var fireball = fireballPool.Pop();
		// Shots spawn 50 units along the head's up axis and are unparented so they travel free of
		// the bird.
		fireball.transform.position = head.position + head.up * 50;

		fireball.transform.parent = null;

		fireball.SetActive(true);

		OneShotAudio oneShot = AudioPool.Instance.PopOneShot();
		// The pooled one-shot audio is parented to the fireball so the sound follows it.
		oneShot.transform.parent = fireball.transform;
		oneShot.PlayOneShot(shootAudio, fireball.transform.position);
		
		var dir = attacker.position - fireball.transform.position;
		// Adding a random vector up to spread in length bends the aim and scales the speed: with
		// spread 0.2 the speed ranges from 0.8 to 1.2 times shootSpeed.
		fireball.GetComponent<Projectile>().Fire(shootSpeed * (dir.normalized + Random.insideUnitSphere * spread));
	}

	private void StartLaser()
	{ 
		laserGO.SetActive(true);
	}
	
	private void StopLaser()
	{ 
		laserGO.SetActive(false);
	}

	private void SetLaserDirection(Vector3 dir)
	{
		// The beam is placed at the head and rotated to face along dir.
		laserGO.transform.SetPositionAndRotation(head.position, Quaternion.LookRotation(dir));
	}

	public void StartIntroduction()
	{
		isEnabled = true;
	}
}
