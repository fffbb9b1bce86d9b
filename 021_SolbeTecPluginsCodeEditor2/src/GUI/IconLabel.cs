/*
 * Shows an icon and a text label side by side in a two-column grid, with the icon in column 0 and
 * the label in column 1. Caption and localisation properties pass straight through to the inner
 * label, and the image path goes to the icon.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Graphics;
using SolbeTec.GUI.Styles;


namespace SolbeTec.Plugins.CodeEditor2.GUI
{
	public sealed class IconLabel : Grid
	{
		readonly Label label;
		readonly Image icon;
		
		/// <summary>
		/// Write-only; the path is forwarded to the inner image, which draws it as a font icon.
		/// </summary>
		public string FontImagePath { set { icon.FontImagePath = value; } }
		
		public string Caption
		{
			get { return label.Caption; }
			set { label.Caption = value; }
		}
		
		public string LocalisationCaption
		{
			get { return label.LocalisationCaption; }
			set { label.LocalisationCaption = value; }
		}
		
		public string[] LocalisationArguments
		{
			get { return label.LocalisationArguments; }
			set { label.LocalisationArguments = value; }
		}
		
		public Colour LabelColour
		{
			// Reads the label's colour only, on the assumption that the setter keeps the label and
			// icon colours the same.
			get { return label.ContentColour; }
			set
			{
				// The setter applies one colour to both children and ignores the assignment if
				// either has not been created yet.
				if (label == null || icon == null)
					return;
				
				label.ContentColour = value;
				icon.ContentColour = value;
			}
		}
		
		public IconLabel()
			: base(2, 1, "grid_container")
		{
			GridResizeMode = eGridResizeMode.Element;
			
			// Two equal star columns split the width evenly between icon and label.
			GridColumnLayout[0] = new GridLayout(1f, eGridLayoutMode.Star);
			GridColumnLayout[1] = new GridLayout(1f, eGridLayoutMode.Star);
			
			GridRowLayout[0] = new GridLayout(100, eGridLayoutMode.Percentage);
			
			label = new Label()
			{
				
				Top = GUIMeasurement.DpiPixels(1),
				Left = GUIMeasurement.DpiPixels(8),
				Height = GUIMeasurement.DpiPixels(22),
				MarginRight = GUIMeasurement.DpiPixels(8),
				HAlignment = eFontAlign.Left,
				VAlignment = eFontAlign.Middle,
				ContentColour = new Colour(250, 250, 250, 255)
			};
			
			icon = new Image()
			{
				ContentColour = new Colour(250, 250, 250, 255),
				Left = GUIMeasurement.DpiPixels(8),
				MarginRight = GUIMeasurement.DpiPixels(8),
				Top = GUIMeasurement.DpiPixels(1),
				Width = GUIMeasurement.DpiPixels(14),
				Height = GUIMeasurement.DpiPixels(14),
				VectorIconSize = new GUIMeasurement(12.666667f, eGUIMeasurementMode.Pixels),
				ImageFlags = eImageFlags.DrawFont | eImageFlags.Centred | eImageFlags.DplusMonochrome128,
			};
			
			this[0, 0].AddChildGadget(icon);
			this[1, 0].AddChildGadget(label);
		}
	}
}
