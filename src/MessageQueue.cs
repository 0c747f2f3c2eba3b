/*
 * Shows text messages one at a time through an animator. Enqueue stores them, and Update starts
 * the next one only while nothing is showing and layer 0 is in "MessageIdle". ShowMessage then
 * sets the text, fires "On", waits the duration and fires "Off".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MessageQueue : MonoBehaviour {
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private UnityEngine.UI.Text text;

    public struct Message {
        public string text;
        public float duration;

        public Message(string text, float duration) {
            this.text = text;
            this.duration = duration;
        }
    }

    Queue<Message> queue = new Queue<Message>();
    // Set from the dequeue until the "Off" trigger: the animator still reports "MessageIdle" while
    // it moves to the shown state.
    bool showing;

    void Update() {
        if (queue.Count > 0 && !showing) {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("MessageIdle")) {
                showing = true;
                StartCoroutine(ShowMessage(queue.Dequeue()));
            }
        }
    }

    private IEnumerator ShowMessage(Message message) {
        text.text = message.text;
        animator.SetTrigger("On");
        yield return new WaitForSeconds(message.duration);
        animator.SetTrigger("Off");
        showing = false;
    }

    public void Enqueue(string messageText, float messageDuration) {
        // Empty text and zero or negative durations are dropped, so a queued message always waits
        // a positive time.
        if (string.IsNullOrEmpty(messageText) || messageDuration <= 0) return;
        queue.Enqueue(new Message(messageText, messageDuration));
    }
}
