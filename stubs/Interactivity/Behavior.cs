/*
 * STAND-IN for System.Windows.Interactivity (the Blend SDK behaviours library), which no package
 * registry here serves: only Behavior<T>, the base class the POS derives from, with the members the
 * derived class uses (AssociatedObject, OnAttached, OnDetaching).
 */
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
