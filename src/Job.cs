using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine that starts as soon as the Job is made and can be killed. Jobs run on one host
/// object of the current scene, so they don't need a MonoBehaviour of their own and end with
/// the scene that started them (a match's jobs don't reach into the next match).
/// </summary>
public class Job {
	private static JobRunner runner;

	private readonly IEnumerator coroutine;
	private bool killed;

	public Job(IEnumerator coroutine) {
		this.coroutine = coroutine;
		Runner().StartCoroutine(Run());
	}

	/// <summary>
	/// Stops the job at its next step; what it is waiting on is dropped.
	/// </summary>
	public void Kill() {
		killed = true;
	}

	private IEnumerator Run() {
		while (!killed && coroutine.MoveNext()) {
			yield return coroutine.Current;
		}
	}

	private static JobRunner Runner() {
		if (runner == null) {
			runner = new GameObject("JobManager").AddComponent<JobRunner>();
		}
		return runner;
	}

	private class JobRunner : MonoBehaviour {
	}
}
