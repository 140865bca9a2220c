// Stand-in for the maker's NY.Common framework (NY.Common.Bus), which can't be had: an in-process, synchronous command/event bus.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NY.Common.Bus
{
    public abstract class Command { }

    public abstract class Event
    {
        public DateTime DateTime { get; set; }
    }

    public interface ICommandHandler<in TCommand> where TCommand : Command
    {
        void Handle(TCommand command);
    }

    public interface IEventHandler<in TEvent> where TEvent : Event
    {
        void Handle(TEvent @event);
    }

    public interface ICommandSender
    {
        void Send<TCommand>(TCommand command) where TCommand : Command;
        TResult SendAndGetResult<TResult, TCommand>(TCommand command, Func<TCommand, TResult> selector) where TCommand : Command;
    }

    public interface IEventPublisher
    {
        void Publish<TEvent>(TEvent @event) where TEvent : Event;
    }

    public static class CommandSenderExtensions
    {
        /// <summary>SendAndGetResult with the selector before the command, as some callers write it.</summary>
        public static TResult SendAndGetResult<TResult, TCommand>(this ICommandSender sender, Func<TCommand, TResult> selector, TCommand command)
            where TCommand : Command
            => sender.SendAndGetResult(command, selector);
    }

    /// <summary>Dispatches commands to the one handler registered for their exact type, and events to every handler of their type.</summary>
    public class Bus : ICommandSender, IEventPublisher
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, Action<object>> _commandHandlers = new Dictionary<Type, Action<object>>();
        private readonly Dictionary<Type, List<KeyValuePair<object, Action<object>>>> _eventHandlers = new Dictionary<Type, List<KeyValuePair<object, Action<object>>>>();

        /// <summary>Registers every closed ICommandHandler&lt;&gt; / IEventHandler&lt;&gt; the handler's type implements.</summary>
        public void Register(object handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            foreach (var itf in handler.GetType().GetInterfaces())
            {
                if (!itf.IsGenericType) continue;
                var def = itf.GetGenericTypeDefinition();
                var messageType = itf.GetGenericArguments()[0];
                var handle = itf.GetMethod("Handle");
                Action<object> call = m => Invoke(handle, handler, m);
                lock (_sync)
                {
                    if (def == typeof(ICommandHandler<>))
                    {
                        _commandHandlers[messageType] = call;
                    }
                    else if (def == typeof(IEventHandler<>))
                    {
                        if (!_eventHandlers.TryGetValue(messageType, out var list))
                            _eventHandlers[messageType] = list = new List<KeyValuePair<object, Action<object>>>();
                        if (!list.Exists(m => ReferenceEquals(m.Key, handler)))
                            list.Add(new KeyValuePair<object, Action<object>>(handler, call));
                    }
                }
            }
        }

        public void Send<TCommand>(TCommand command) where TCommand : Command
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            Action<object> call;
            lock (_sync)
            {
                if (!_commandHandlers.TryGetValue(command.GetType(), out call))
                    throw new InvalidOperationException("No handler registered for command " + command.GetType().FullName);
            }
            call(command);
        }

        public TResult SendAndGetResult<TResult, TCommand>(TCommand command, Func<TCommand, TResult> selector) where TCommand : Command
        {
            Send(command);
            return selector(command);
        }

        public void Publish<TEvent>(TEvent @event) where TEvent : Event
        {
            if (@event == null) throw new ArgumentNullException(nameof(@event));
            List<Action<object>> calls;
            lock (_sync)
            {
                if (!_eventHandlers.TryGetValue(@event.GetType(), out var list)) return;
                calls = list.ConvertAll(m => m.Value);
            }
            foreach (var call in calls) call(@event);
        }

        private static void Invoke(MethodInfo handle, object handler, object message)
        {
            try
            {
                handle.Invoke(handler, new[] { message });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
