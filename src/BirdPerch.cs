/*
 * Holds landing spots on an object, picks the one facing a given heading, and hurts whichever
 * SeaMonster is perched there some time after FlameDemolished is called. OnLand and OnTakeoff keep
 * track of the current monster, and the delayed damage checks it only after its wait.
 */
using System.Collections;
using UnityEngine;

public class BirdPerch : MonoBehaviour
{
	[System.Serializable]
	public struct Perch
	{
		[SerializeField] private Vector3 normal;
		[SerializeField] private Vector3 position;
		[SerializeField] private Transform parent;

		/// <summary>
		/// Position and normal are stored in the parent's local space and converted to world space
		/// on each read, so perches follow the parent as it moves.
		/// </summary>
		public Vector3 Position => parent.TransformPoint(position);
		public Vector3 Normal => parent.TransformDirection(normal);
		public Transform Parent => parent;

		public Perch(Vector3 position, Vector3 normal, Transform parent)
		{
			this.parent = parent;
			this.position = position;
			this.normal = normal;
		}

		public void SetParent(Transform parent) => this.parent = parent;

		public void Validate()
		{
			normal.Normalize();
		}
	}

	[SerializeField] private Perch[] perches;
	[SerializeField] private float demolishDamageDelay = 1;

	private SeaMonster monster;

	public void OnLand(SeaMonster monster) => this.monster = monster;
	public void OnTakeoff() => monster = null;

	public Perch GetBestPerch(Vector3 forward)
	{
		// Flattening forward makes the choice depend only on horizontal heading; the perch whose
		// inward normal lines up best with it wins, and ties keep the earlier index.
		forward.y = 0;

		int bestIndex = -1;
		float bestScore = float.MinValue;

		for (int i = 0; i < perches.Length; i++)
		{
			float dot = Vector3.Dot(forward, -perches[i].Normal);

			if (dot > bestScore)
			{
				bestIndex = i;
				bestScore = dot;
			}
		}

		return perches[bestIndex];
	}

	public void FlameDemolished(Transform attacker) => StartCoroutine(DemolishDelay(attacker));

	private IEnumerator DemolishDelay(Transform attacker)
	{
		yield return new WaitForSeconds(demolishDamageDelay);

		if(monster != null)
			monster.TakeDamage(new DamageData(DamageType.Fire, 20, Vector3.zero, monster.transform.position, monster.GetComponentInChildren<Collider>(), attacker));
	}

	private void OnValidate()
	{
		for (int i = 0; i < perches.Length; i++)
		{
			perches[i].Validate();
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		foreach (var perch in perches)
		{
			Gizmos.DrawSphere(perch.Position, 5);
			Gizmos.DrawLine(perch.Position, perch.Position + perch.Normal * 20);
		}
	}
}
