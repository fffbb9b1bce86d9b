/*
 * Registers a plugin that opens an onboarding desktop tab, either from a menu command or when a
 * project loads while a cloud preference flag is true. Showing the tab waits for the next
 * post-layout pass. It then builds a panel from a layout, fills its markdown sections with
 * localised text and icon paths, and wires click handlers. A static flag blocks a second tab while
 * one is open. Opening sets the preference true, and a user closing the tab sets it false, so the
 * tab reappears on each project load until dismissed.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System;
using System.Collections.Generic;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using static SolbeTec.IDE;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;

namespace SolbeTec.Plugins.IDEOnBoarding
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "IDEOnBoarding";
        public string FeatureFlag => string.Empty;
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = [];

			// Runs on every project load, so the preference check in OpenOnBoardingOnLoad happens
			// each time a project opens.
			OnProjectLoaded.DoEveryTime(IDEOnBoardingModule.OpenOnBoardingOnLoad);
			
			Command.add(new MenuCommand(()=>
			{ 
				IDEOnBoardingModule.ShowOnBoarding();
			}), "open_on_boarding", "", "Open IDE on boarding", "function");
        }
        public void Unload()
        {
        }
    }

	[Module("IDEOnBoarding", "Used to open an in-IDE onboarding tab")]
	public static class IDEOnBoardingModule
	{
		/// <summary>
		/// True from when a tab is built until its closing handler runs; it stops duplicate tabs
		/// from opening.
		/// </summary>
		private static bool OnboardingOpen;

		public static void ShowOnBoarding()
		{
			// The body runs once after the next layout pass, so the flag and current project are
			// checked then, not at call time; with no project loaded nothing happens.
			SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() =>
			{
				if(!OnboardingOpen && ProjectManager.Current != null)
				{
					var layout = LayoutManager.CreateLayout("OnBoardingPanel");
					
					// A tab opens only if the layout's first entry is a ScrollPanel; otherwise the
					// flag stays false.
					if (layout[0] is ScrollPanel onBoardingPanel)
					{
						OnboardingOpen = true;

						// Set to true so the tab reopens on later project loads until it is
						// explicitly closed.
						PreferencesManager.Set("cloud.General Settings.ShowIDEOnBoarding", true);
						PreferencesManager.Save(true);
						
						var tab = IDE.WindowManager.OpenLocalisedDesktopTab("IDEOnBoarding_Tab_Name", false);

						// Each child ScrollPanel is a section keyed by its layout name; in most
						// sections the second markdown gets an image style and an icon path passed
						// as a format argument to its localised string.
						foreach (var img in onBoardingPanel.Gadgets)
						{
							if (img is ScrollPanel)
							{
								switch (img.LayoutID.Name)
								{
									case "onboarding_ins":
										MarkdownPanel ins_text_1 = img.FindGadget<MarkdownPanel>("onboarding_ins_text_1");
										MarkdownPanel ins_text_2 = img.FindGadget<MarkdownPanel>("onboarding_ins_text_2");
										if (ins_text_1 != null && ins_text_2 != null)
										{
											ins_text_2.Style = new() { ImageStyle = "onboarding_markdown_image" };

											string ins_text_1_str = Language.GetString("IDEOnBoarding_Ins_Text_1");
											string ins_text_2_str = Language.GetString("IDEOnBoarding_Ins_Text_2", "ResourceIcons/icon_RT_room.png");

											ins_text_1.MarkdownContent = ins_text_1_str;
											ins_text_2.MarkdownContent = ins_text_2_str;
										}
										break;
									case "onboarding_output":
										MarkdownPanel output_text = img.FindGadget<MarkdownPanel>("onboarding_output_text");
										if (output_text != null)
										{
											string output_text_str = Language.GetString("IDEOnBoarding_Output_Text");
											output_text.MarkdownContent = output_text_str;
										}
										break;
									case "onboarding_help":
										MarkdownPanel help_text = img.FindGadget<MarkdownPanel>("onboarding_help_text");
										if (help_text != null)
										{
											var doc_URL = GetManualURL();
											string help_text_str = Language.GetString("IDEOnBoarding_Help_Text", doc_URL);
											help_text.MarkdownContent = help_text_str;
										}
										break;
									case "onboarding_ab":
										MarkdownPanel ab_text_1 = img.FindGadget<MarkdownPanel>("onboarding_ab_text_1");
										MarkdownPanel ab_text_2 = img.FindGadget<MarkdownPanel>("onboarding_ab_text_2");
										if (ab_text_1 != null && ab_text_2 != null)
										{
											ab_text_2.Style = new() { ImageStyle = "onboarding_markdown_image" };

											string ab_text_1_str = Language.GetString("IDEOnBoarding_AB_Text_1");
											string ab_text_2_str = Language.GetString("IDEOnBoarding_AB_Text_2", "Buttons/icon_IDE_add.png");

											ab_text_1.MarkdownContent = ab_text_1_str;
											ab_text_2.MarkdownContent = ab_text_2_str;
										}
										break;
									case "onboarding_play":
										MarkdownPanel play_text_1 = img.FindGadget<MarkdownPanel>("onboarding_play_text_1");
										MarkdownPanel play_text_2 = img.FindGadget<MarkdownPanel>("onboarding_play_text_2");
										if (play_text_1 != null && play_text_2 != null)
										{
											play_text_2.Style = new() { ImageStyle = "onboarding_markdown_image" };

											string play_text_1_str = Language.GetString("IDEOnBoarding_Play_Text_1");
											string play_text_2_str = Language.GetString("IDEOnBoarding_Play_Text_2", "IDE_Toolbar/icon_IDE_play.png");

											play_text_1.MarkdownContent = play_text_1_str;
											play_text_2.MarkdownContent = play_text_2_str;
										}
										break;
								}

								// Bring to front
								var head = img.FindGadget<Image>(img.LayoutID.Name + "_mask");
								if (head is not null)
								{
									// Removing and re-adding the section moves it to the end of
									// the gadget list, which the code treats as the front.
									head.OnMouseDown.DoEveryTime((float _, float _, eMouseButtons _) =>
									{
										onBoardingPanel.Gadgets.Remove(img);
										onBoardingPanel.Gadgets.Add(img);
									});
								}
							}

							// This switch runs for every child, not only ScrollPanels, so a help
							// section of any gadget type gets the double-click that runs the help
							// command.
							switch (img.LayoutID.Name)
							{
								case "onboarding_help":
									img.OnMouseLeftDoubleClick.DoEveryTime((float _, float _, eMouseButtons _) => 
									{
										Command.execute("show_ide_help", string.Empty);
									});
									break;
							}
						}
						
						tab.TabPanel.AddGadget(onBoardingPanel);
						
						tab.OnTabClosing.DoOnce(() =>
						{
							OnboardingOpen = false;

							// The preference is cleared only when the user closes the tab; a close
							// caused by project shutdown leaves it true, so the tab returns on the
							// next load.
							if(!IDE.ProjectClosing)
							{
								PreferencesManager.Set("cloud.General Settings.ShowIDEOnBoarding", false);
								PreferencesManager.Save(true);
							}
						});

						// Activation waits for a further post-layout pass, after the panel has
						// been added.
						SolbeTec.GUI.WindowManager.OnPostLayout.DoOnce(() => tab.ActivateTab());
					}
				}
			});
		}

		// Open onboarding panel each launch until the user closes it
		public static void OpenOnBoardingOnLoad(ProjectLoadedMessage message)
		{
			if (PreferencesManager.Get("cloud.General Settings.ShowIDEOnBoarding", false))
			{
				IDEOnBoardingModule.ShowOnBoarding();
			}
		}

		private static string GetManualURL()
		{
			// The manual language setting is cut at its first '/' and trimmed, and that code
			// selects a localised manual URL; an empty result falls back to a built-in default.
			var url = Language.GetExactString(PreferencesManager.GetSetting<string>("machine.General Settings.Help.Manual_Language").Split('/')[0].Trim(), "_MANUAL_ONLINE_URL");
			if(string.IsNullOrEmpty(url))
				url = "https://manual.example/monthly/en";
		
			// Both replacements target the "monthly" segment; if both flags are set, beta wins
			// because the LTS replace then finds no "monthly".
			if (IDE.IsNewBeta)
				url = url.Replace("monthly", "beta");
		
			if (IDE.IsLTS)
				url = url.Replace("monthly", "lts");
		
			return url;
		}
	}
}
