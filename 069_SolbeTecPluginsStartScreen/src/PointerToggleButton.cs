/*
 * Gives a ToggleButton the same hover cursor as PointerButton. OnEnter adds a "Pointer" cursor and
 * keeps its id, and OnLeave or Destroy removes it and sets the id back to -1. All cursor calls go
 * through StartScreenModule.Ide, so they are skipped while no IDE is set.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;


namespace SolbeTec.Plugins.StartScreen
{
    public class PointerToggleButton : ToggleButton
    {
        private static SolbeTec.IWindowInterface WindowManager
        {
            get { return StartScreenModule.Ide?.WindowManager; }
        }

        public PointerToggleButton()
        {
            OnEnter.DoEveryTime(OnEnter_Cursor);
            OnLeave.DoEveryTime(OnLeave_Cursor);
        }

        /// <summary>
        /// -1 marks that no cursor is held, so remove is called only for an id this button added.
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
            // Guards against adding a cursor twice, which would leave the first one unremovable.
            if (m_cursorId != -1) return;
            if (WindowManager is null) return;
            m_cursorId = WindowManager.AddCursor("Pointer");
        }

        public override void Destroy()
        {
            base.Destroy();

            // Destroy can come while the mouse is still over the button, with no leave event, so
            // the cursor is released here too.
            if (m_cursorId != -1)
            {
                WindowManager?.RemoveCursor(m_cursorId);
                m_cursorId = -1;
            }
        }
    }
}
