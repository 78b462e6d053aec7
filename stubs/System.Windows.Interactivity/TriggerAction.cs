// Plain stand-in for TriggerAction<T> of the System.Windows.Interactivity library, which no registry serves here.
// An action attached to one element (AssociatedObject); Invoke is what a trigger runs. Nothing in the program
// attaches one yet, so no trigger types are here.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that works on the element of type T it is attached to.
    /// </summary>
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// The element this action is attached to; null until Attach.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
        }

        public void Detach()
        {
            AssociatedObject = null;
        }

        /// <summary>
        /// Runs the action.
        /// </summary>
        protected abstract void Invoke(object parameter);
    }
}
