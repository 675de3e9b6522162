/*
 * Keeps one combined UnityAction per event name. StartListening adds a listener onto whatever is
 * already stored for that name, and TriggerEvent calls them all; for a name that was never
 * registered it does nothing.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace Rainbow
{
	public class EventManager : Singleton<EventManager>
	{
		private readonly Dictionary<string, UnityAction> mEvents = new Dictionary<string, UnityAction>();

		public void StartListening (string eventName, UnityAction listener)
		{
			mEvents.TryGetValue(eventName, out var listeners);
			mEvents[eventName] = listeners + listener;
		}

		public void TriggerEvent (string eventName)
		{
			if (mEvents.TryGetValue(eventName, out var listeners) && listeners != null)
			{
				listeners();
			}
		}
	}
}
