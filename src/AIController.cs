using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the jobs of the bot it belongs to, so they can all be stopped together.
/// </summary>
public class AIController : MonoBehaviour {
	private readonly List<Job> jobs = new List<Job>();

	public Job Run(IEnumerator routine) {
		Job job = new Job(routine);
		jobs.Add(job);
		return job;
	}

	public void KillAllJobs() {
		foreach (Job job in jobs) {
			job.Kill();
		}
		jobs.Clear();
	}

	/// <summary>
	/// Jobs run on a shared host, so they are killed with the bot rather than left running to the
	/// end of the scene.
	/// </summary>
	private void OnDestroy() {
		KillAllJobs();
	}
}
