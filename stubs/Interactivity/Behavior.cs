/*
 * STAND-IN for System.Windows.Interactivity (the Blend SDK behaviours library), which no package
 * registry here serves: only Behavior<T>, the base class the POS derives from. Attach stores the
 * element and calls OnAttached; Detach calls OnDetaching and forgets the element.
 */
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
