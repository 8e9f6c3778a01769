/*
 * Finds the first validation failure in a WPF element tree. GetErrors checks the given element,
 * then walks its logical children depth-first. It returns the errors of the first element that has
 * any and gives that element keyboard focus, or returns an empty array when every element passes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.Helper;

public class Validator
{
    public static System.Collections.Generic.IList<ValidationError> GetErrors(DependencyObject node)
    {
        // Validation.GetHasError works for controls that have validation rules attached 
        if (node != null && Validation.GetHasError(node))
        {
            // If the focus is on the element, then keyboard focus will work 
            // otherwise you may want to set the focus first 
            if (node is IInputElement)
                Keyboard.Focus((IInputElement)node);

            return Validation.GetErrors(node);
        }

        // If this dependency object is not valid, check all children 
        foreach (object subnode in LogicalTreeHelper.GetChildren(node))
            if (subnode is DependencyObject)
            {
                // If a child is not valid, return errors 
                var errors = GetErrors((DependencyObject)subnode);
                if (errors.Count > 0)
                    return errors;
            }

        // All dependency objects are valid 
        return new ValidationError[] { };
    }
}
