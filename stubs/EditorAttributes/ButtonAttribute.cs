// Stand-in for EditorAttributes' [Button]: in the Editor it draws an Inspector button that calls the method; here
// it only decorates.
using System;

namespace EditorAttributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
        public string ButtonLabel { get; }
        public ButtonAttribute(string buttonLabel = "") { ButtonLabel = buttonLabel; }
    }
}
