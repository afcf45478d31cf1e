/*
 * An event pool keyed by string tags. Tags are published or unpublished, handlers subscribe and
 * unsubscribe per tag, and FireEvent raises a tag with an optional sender and arguments.
 */
using System;

namespace UEventPools
{
    public delegate void AsyncMethodCaller(string name, ElementEventArgs param);

    /// <summary>
    /// Inside UEventPools, this name hides System.MulticastDelegate for unqualified uses.
    /// </summary>
    public delegate void MulticastDelegate(object sender, EventArgs e);

    /// <summary>
    /// Интерфейс пула событий.
    /// </summary>
    /// <remarks>Идея: пул событий должен постоянно жить.</remarks>
    public interface IEventPool{
        #region Для событий - триггеровкit

        void Publish(params string[] tags);

        void UnPublish(params string[] tags);

        #endregion

        #region Для времени выполнения

        void Subscribe(string tag, EventHandler eventHandler, bool loose);

        void Subscribe(string tag, MulticastDelegate curdelegate);

        void UnSubscribe(string tag, MulticastDelegate curdelegate);

        void FireEvent(string tag);
        void FireEvent(string tag, EventArgs args);
        void FireEvent(string tag, Object sender);
        void FireEvent(string tag, Object sender, EventArgs args);

        #endregion

    }
}
