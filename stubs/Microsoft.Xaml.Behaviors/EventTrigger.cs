// Stand-in for the Microsoft.Xaml.Behaviors library: a trigger that runs actions when an element raises an event.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Runs its actions whenever the element raises the CLR event named <see cref="EventName"/>.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : AttachableObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Actions), typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));

        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        /// <summary>
        /// Creates a trigger with no actions.
        /// </summary>
        public EventTrigger()
        {
            // Held as a property value so the actions share this trigger's inheritance context.
            SetValue(ActionsPropertyKey, new FreezableCollection<InvokeCommandAction>());
        }

        /// <summary>The name of the element's event, e.g. IsVisibleChanged.</summary>
        public string EventName { get; set; }

        /// <summary>The actions to run.</summary>
        public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsPropertyKey.DependencyProperty);

        internal override void Attach(DependencyObject associatedObject)
        {
            _source = associatedObject;
            _event = associatedObject.GetType().GetEvent(EventName);
            var argsType = _event.EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;
            var method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, method.MakeGenericMethod(argsType));
            _event.AddEventHandler(_source, _handler);
        }

        internal override void Detach()
        {
            _event.RemoveEventHandler(_source, _handler);
            _source = null;
        }

        private void OnEvent<TArgs>(object sender, TArgs e)
        {
            foreach (var action in Actions)
            {
                action.Invoke(e);
            }
        }
    }
}
