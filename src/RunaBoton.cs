using System;

namespace AdornosMod
{
    // Botón que llama a alActivar cuando lo activan.
    public class RunaBoton : GoPointerButton
    {
        public Action alActivar;
        /// <summary>
        /// Both overloads behave the same way. With alActivar null, activation does nothing.
        /// </summary>
        public override void OnActivate() { if (alActivar != null) alActivar(); }
        public override void OnActivate(GoPointer activatingPointer)
        { if (alActivar != null) alActivar(); }
    }
}
