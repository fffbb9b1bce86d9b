/*
 * A button that shows the window manager's "Pointer" cursor while the mouse is over it. Entering
 * adds the cursor and stores its id; leaving or destroying removes it and resets the id to -1. The
 * window manager is looked up through StartScreenModule.Ide on each use, so every step is skipped
 * while no IDE is set.
 */
using SolbeTec.GUI.Gadgets;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.StartScreen
{
    public class PointerButton : Button
    {
        private static SolbeTec.IWindowInterface WindowManager
        {
            get { return StartScreenModule.Ide?.WindowManager; }
        }

        public PointerButton()
        {
            OnEnter.DoEveryTime(OnEnter_Cursor);
            OnLeave.DoEveryTime(OnLeave_Cursor);
        }

        /// <summary>
        /// -1 means this button currently holds no cursor.
        /// </summary>
        private int m_cursorId = -1;

        private void OnLeave_Cursor(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            if (m_cursorId != -1)
            {
                WindowManager?.RemoveCursor(m_cursorId);
                m_cursorId = -1;
            }
        }
        private void OnEnter_Cursor(float _mousex, float _mousey, eMouseButtons _buttons)
        {
            // A second enter without a leave would otherwise add another cursor and lose the first
            // id.
            if (m_cursorId != -1) return;
            if (WindowManager is null) return;
            m_cursorId = WindowManager.AddCursor("Pointer");
        }

        public override void Destroy()
        {
            base.Destroy();

            if (m_cursorId != -1)
            {
                WindowManager?.RemoveCursor(m_cursorId);
                m_cursorId = -1;
            }
        }
    }
}
