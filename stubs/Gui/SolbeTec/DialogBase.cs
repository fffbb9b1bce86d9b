// Part of the GUI toolkit stand-in: what the message and confirmation dialogs share (a title, a
// message label, buttons; opened in the window manager, closed when a button is clicked).
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec
{
    public class DialogBase : Window
    {
        public Label TitleLabel { get; } = new Label { LayoutID = new LayoutID("title") };
        public Label MessageLabel { get; } = new Label { LayoutID = new LayoutID("message") };

        protected DialogBase(string _layout, string _title, string _message, string[] _args)
        {
            LayoutID = new LayoutID(_layout);
            TitleLabel.LocalisationCaption = _title;
            AddGadget(TitleLabel);
            AddGadget(MessageLabel);
            SetText(null, _message == null ? null : Language.GetString(_message, _args ?? Array.Empty<object>()));
            WindowManager.Instance.AddWindow(this);
            WindowManager.Instance.SetFocus(this);
        }

        /// <summary>A dialog kept open stays when a button is clicked (the caller closes it).</summary>
        public bool KeepOpen { get; set; }

        public override string DisplayText => TitleLabel.DisplayText;

        /// <summary>The title, a localisation key.</summary>
        public override string LocaliseTitle
        {
            get => TitleLabel.LocalisationCaption;
            set => TitleLabel.LocalisationCaption = value;
        }

        /// <summary>Sets the title and the message, both localisation keys (null keeps the title).</summary>
        public void SetLocalisedText(string _title, string _message)
        {
            if (_title != null)
                TitleLabel.LocalisationCaption = _title;
            MessageLabel.Caption = null;
            MessageLabel.LocalisationCaption = _message;
        }

        /// <summary>Fills the message's places.</summary>
        public void SetLocalisationArguments(params string[] _args)
        {
            MessageLabel.LocalisationArguments = _args;
        }

        /// <summary>Sets the title (a localisation key; null keeps it) and the message text.</summary>
        public void SetText(string _title, string _message)
        {
            if (_title != null)
                TitleLabel.LocalisationCaption = _title;
            MessageLabel.LocalisationCaption = null;
            MessageLabel.Caption = _message;
        }

        protected Button AddButton(string _name, string _label, Action _onClick)
        {
            var button = new Button(_name) { LocalisedLabel = _label };
            button.OnButtonClick.DoEveryTime(() =>
            {
                if (!KeepOpen)
                    Close();
                _onClick();
            });
            AddGadget(button);
            return button;
        }
    }
}
