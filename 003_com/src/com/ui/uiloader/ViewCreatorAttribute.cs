using System;

namespace com.ui.uiloader
{
    /// <summary>
    /// Marks a static method <c>IView Creat()</c> as the creator of a window; without ViewName the
    /// window takes the name of the method's declaring type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ViewCreatorAttribute : Attribute
    {
        public string ViewName { get; set; }
    }
}
