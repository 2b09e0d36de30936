/*
 * Lets a component receive server events on any thread and handle them later on the thread that
 * calls ProcessEventQueue. CreateQueuedListener wraps a handler so an event only enqueues the
 * handler with its arguments. ProcessEventQueue then drains the queue in arrival order and runs
 * each one.
 */
using CyroNor;
using static CyroNor.TunerLife.Net.Server;
using System.Collections.Concurrent;
using System;

namespace CyroNor.TunerLife
{
	public class ServerEventQueueMonoBehaviour : UnityEngine.MonoBehaviour
	{
		protected ConcurrentQueue<EventQueueElement> mEventQueue = new ConcurrentQueue<EventQueueElement>();
		
		
		protected ServerEventHandler CreateQueuedListener(Action<DataEventArgs> handler)
		{
			return delegate(DataEventArgs e) {
				this.mEventQueue.Enqueue(new EventQueueElement(handler, e));
			};
		}
		
		protected void ProcessEventQueue()
		{
			EventQueueElement element;
			while(mEventQueue.TryDequeue(out element))
			{
				try
				{
					// An exception from one handler is discarded, so the remaining queued events
					// still run.
					element.handler.DynamicInvoke(element.args);
				}
				catch(System.Exception)
				{
				}
			}
		}
		
		
		protected sealed class EventQueueElement
		{
			public Action<DataEventArgs> handler;
			public DataEventArgs args;
			
			public EventQueueElement(Action<DataEventArgs> handler, DataEventArgs args)
			{
				this.handler = handler;
				this.args = args;
			}
		}
	}
}
