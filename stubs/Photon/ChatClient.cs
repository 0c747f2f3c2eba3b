// Stands in for Photon Chat's client, as far as friends' statuses go: the clients in this process relay their published statuses to the clients that added them as friends; there is no chat server.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon.Chat
{
    public interface IChatClientListener
    {
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public static class ChatUserStatus
    {
        public const int Online = 2;
    }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId) { UserId = userId; }

        public string UserId { get; private set; }
    }

    public class ChatClient
    {
        private static readonly List<ChatClient> connected = new List<ChatClient>();

        static ChatClient()
        {
            EngineHost.onReset += connected.Clear;
        }

        private readonly IChatClientListener listener;
        private readonly List<string> friends = new List<string>();
        private readonly Queue<Action> incoming = new Queue<Action>();
        private string userId;
        private int status;
        private object message;

        public ChatClient(IChatClientListener listener) { this.listener = listener; }

        /// <summary>Connects at once as the user of authValues (the app id and version are not checked).</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            userId = authValues.UserId;
            connected.Add(this);
            return true;
        }

        /// <summary>Hands the status updates that have arrived to the listener.</summary>
        public void Service()
        {
            while (incoming.Count > 0) incoming.Dequeue()();
        }

        /// <summary>Publishes the status and its message to every client that has this user as a friend.</summary>
        public bool SetOnlineStatus(int status, object message)
        {
            this.status = status;
            this.message = message;
            foreach (ChatClient c in connected) if (c.friends.Contains(userId)) c.Receive(this);
            return true;
        }

        /// <summary>Follows these users' statuses; the statuses they have published arrive as updates.</summary>
        public bool AddFriends(string[] friends)
        {
            foreach (string friend in friends) if (!this.friends.Contains(friend)) this.friends.Add(friend);
            foreach (ChatClient c in connected) if (c.status != 0 && Array.IndexOf(friends, c.userId) >= 0) Receive(c);
            return true;
        }

        private void Receive(ChatClient from)
        {
            string user = from.userId;
            int status = from.status;
            object message = from.message;
            incoming.Enqueue(() => listener.OnStatusUpdate(user, status, message != null, message));
        }
    }
}
