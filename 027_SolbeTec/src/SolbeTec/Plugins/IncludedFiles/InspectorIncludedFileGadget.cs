/*
 * Inspector gadget that edits the long CopyToMask flags of one or more included files, with one
 * checkbox per platform target whose Tag is its bit index. When one file is selected, it shows
 * that file's name and a size that is looked up asynchronously; when several are selected, the
 * name and size rows collapse. In the SEPARATED state the mask is read and written as one whole
 * value. In the COALESCED state, SetDifferingCheckboxState records which boxes are on or differ
 * across targets, and ApplyChangedBits later changes only the bits the user toggled since then on
 * each target. Setting Value raises OnValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolbeTec.Inspector;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;

using SolbeTec.Resources;
using SolbeTec.Utils;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using Core.CoreOS.FileAPI;

namespace SolbeTec.Plugins.IncludedFiles
{
	/// <summary>
	/// The Gadget attached to the Inspector on the Included File resource, showing flags as options in the checkbox.
	/// 
	/// Now that we support multi-select, we also show a name and size if there's only one resource,
	/// and only the checkboxes for more than one.
	/// </summary>
	public class InspectorIncludedFileGadget : Grid, IInspectorRootGadget
	{
		private Label mFileNameLabel;
		private Label mFileSizeLabel;
		private Button mAllButton;
		private Button mNoneButton;
		private ListBox mPlatformList;
		private Grid mHeaderGrid;

		/// <summary>
		/// Set to the single selected file whose size should be shown; null while several files are
		/// selected, so late size results are dropped.
		/// </summary>
		private GMIncludedFile mTargetIncludedFile;
		/// <summary>
		/// File whose size lookup is in flight; SetTargets starts no new lookup while it is set,
		/// and both the success and error callbacks clear it.
		/// </summary>
		private GMIncludedFile mActiveFilesizeRes;
		/// <summary>
		/// While true, ApplyToBoundInspectable takes the whole-value path even in the COALESCED
		/// state; the All and None buttons raise it only around their Value assignment.
		/// </summary>
		private bool m_bForceSetAllBits;
		private event FileSizeCalculatedCallback OnFileSizeCalculated;

		private delegate void FileSizeCalculatedCallback(double filesize, GMIncludedFile _resource);

		/// <summary>
		/// Mask of the boxes last shown as checked by SetDifferingCheckboxState or
		/// ApplyChangedBits, with differing boxes counted as checked; it is the baseline for
		/// working out which bits were toggled.
		/// </summary>
		private long m_checkboxState = -1;
		/// <summary>
		/// -1 has every bit set, which is also the value the All button writes.
		/// </summary>
		private long m_currentValue = -1;
		private long Value
		{
			get { return m_currentValue; }
			set
			{
				// Outside COALESCED, assigning an unchanged value raises nothing; in COALESCED
				// every assignment raises, so pressing All twice still fires.
				if (value != m_currentValue || CurrentState == eInspectorCoalesceState.COALESCED)
				{
					m_currentValue = value;
					OnValueChanged.Throw(m_currentValue.ToString());
				}
			}
		}

		public InspectorIncludedFileGadget()
			: base()
		{
			AllowInspectableBinding = true;
			// Gadget lookups must wait until the layout exists; the inspector-update subscription
			// made next is removed again in Destroy.
			OnLayoutCreated.DoOnce(ThisLayoutCreated);
			InspectorManager.OnInspectorUpdate.DoEveryTime(InspectorUpdateEvent);

			OnFileSizeCalculated += new FileSizeCalculatedCallback(FileSizeCalculateComplete);
		}

		public override void Destroy()
		{
			base.Destroy();

			InspectorManager.OnInspectorUpdate.Remove(InspectorUpdateEvent);
			// With the event cleared, a size lookup that finishes after destruction reaches no
			// handler through the null-conditional Invoke.
			OnFileSizeCalculated = null;
		}

		private void ThisLayoutCreated()
		{
			mFileNameLabel = FindGadget<Label>("FileNameLabel", true);
			mFileSizeLabel = FindGadget<Label>("FileSizeLabel", true);
			mAllButton = FindGadget<Button>("AllButton", true);
			mNoneButton = FindGadget<Button>("NoneButton", true);
			mPlatformList = FindGadget<ListBox>("platformList", true);
			mHeaderGrid = FindGadget<Grid>("labels_grid", true);
			// populate checkbox list with platforms
			if (mPlatformList != null)
			{
				foreach (var target in Targets.TargetList)
				{
					// skip this target unless the feature is allowed
					if (target.Key == 31 && !IDE.Reddit_FeatureAllowed)
						continue;
					CheckBox targetCheck = new CheckBox();
					targetCheck.LocalisedLabel = target.Value;
					// The target key is stored as a boxed Int32 and used as the bit index 1L <<
					// key, so keys must lie in 0 to 63.
					targetCheck.Tag = (Int32)target.Key;

					targetCheck.ResizeMode = eStackPanelResizeMode.PercentFillFromEnd;
					targetCheck.OnUpdated.DoEveryTime(_checked =>
					{
						// Every toggle rebuilds the whole mask from all the checkboxes rather than
						// flipping a single bit.
						Value = GetValueFromCheckboxes();
					});

					mPlatformList.AddListItem(targetCheck);
				}


				// The list gets 20 DPI-scaled pixels per target; for example, 10 targets give 200
				// pixels before scaling.
				mPlatformList.Height = GUIMeasurement.DpiPixels(20 * Targets.TargetList.Count);
				mPlatformList.Right = GUIMeasurement.DpiPixels(8);
			}
			if (mAllButton != null)
			{
				mAllButton.OnButtonClick.DoEveryTime(() =>
				{
					// Value -1 sets all 64 bits, including those with no checkbox, and
					// UpdateCheckboxes then shows the result.
					m_bForceSetAllBits = true;
					Value = -1;
					m_bForceSetAllBits = false;
					UpdateCheckboxes(Value);
				});
			}
			if (mNoneButton != null)
			{
				mNoneButton.OnButtonClick.DoEveryTime(() =>
				{
					// Value 0 clears every bit, including bits with no checkbox.
					m_bForceSetAllBits = true;
					Value = 0;
					m_bForceSetAllBits = false;
					UpdateCheckboxes(Value);
				});
			}
		}

		/// <summary>
		/// A non-long value is treated as -1, the same as SetFromInspectableProperty does, so both
		/// sides compare alike.
		/// </summary>
		protected override bool InspectableDiffersFromCurrent(object _value) { return (_value is long ? (long)_value : -1) != Value; }

		/// <summary>
		/// ORs in bit 1 &lt;&lt; tag for each checked box; with tags 2 and 5 checked the result is
		/// 4 | 32 = 36. Differing boxes are shown checked, so their bits are included.
		/// </summary>
		private long GetValueFromCheckboxes()
		{
			var items = mPlatformList.Items;
			long rVal = 0;
			for (int i = 0; i < items.Count; ++i)
			{
				CheckBox item = items[i] as CheckBox;
				if (item.Checked)
				{
					int? tag = item.Tag as Int32?;
					if (tag.HasValue)
					{
						rVal |= (1L << (int)tag);
					}
				}
			}

			return rVal;
		}


		/// <summary>
		/// Each box is checked when its tag's bit is set in the mask, so -1 checks every box and 0
		/// clears them all; mask bits with no box are ignored.
		/// </summary>
		private void UpdateCheckboxes(long _copyMask)
		{
			if (mPlatformList == null)
				return;

			var items = mPlatformList.Items;
			for (int i = 0; i < items.Count; ++i)
			{
				CheckBox item = items[i] as CheckBox;
				int? tag = item.Tag as Int32?;
				if (tag.HasValue)
				{
					bool bChecked = (_copyMask & (1L << (int)tag)) != 0;
					item.SetChecked(bChecked);
				}
			}
		}

		public override void BindInspectable(InspectableAttribute _inspectable, bool _recurse = true)
		{
			base.BindInspectable(_inspectable, _recurse);
			// Both binding paths re-read the selection, so the header and deactivation follow
			// whatever is now inspected.
			SetTargets();
		}

		public override void SetInspectableTargets(System.Collections.Generic.IEnumerable<object> _objects, bool _recurse = true)
		{
			base.SetInspectableTargets(_objects, _recurse);
			SetTargets();
		}

		protected override void SetFromInspectableProperty(object _value)
		{
			// Only the SEPARATED state loads the mask straight into the boxes; it writes
			// m_currentValue directly so that no OnValueChanged is raised. In COALESCED,
			// SetDifferingCheckboxState drives the display instead.
			if (CurrentState == eInspectorCoalesceState.SEPARATED)
			{
				m_currentValue = _value is long ? (long)_value : -1;
				long _copyMask = m_currentValue;
				UpdateCheckboxes(_copyMask);
			}
		}

		protected override object ApplyToBoundInspectable(object _newvalue = null)
		{
			// Whole-mask write: it uses the passed value if that is a long, otherwise the current
			// Value.
			if (CurrentState != eInspectorCoalesceState.COALESCED || m_bForceSetAllBits)
			{
				long _newvalue64 = Value;
				if (_newvalue is long)
					_newvalue64 = (long)_newvalue;

				return base.ApplyToBoundInspectableTyped(_newvalue64);
			}
			else
			{
				// Each target's mask is written inside ApplyChangedBits, so only a Byte 0 is
				// returned here and no mask.
				ApplyChangedBits(m_currentValue);
				return (Byte)0;
			}
		}

		private void SetTargets()
		{
			// The query is deferred, so Count, Any and First each run it again over the current
			// invocation targets, skipping anything that is not a GMIncludedFile.
			var inclFileQry = from GMIncludedFile _incFile in from _obj in InspectableInvocationTargets select _obj as GMIncludedFile
						 where _incFile != null
						 select _incFile;
			bool bMultipleSelect = inclFileQry.Count() > 1;
			// With no header grid or no included file selected, nothing changes, including the
			// target file and the button states.
			if (mHeaderGrid != null && inclFileQry.Any())
			{
				var rowLayout = mHeaderGrid.GridRowLayout;
				if (bMultipleSelect)
				{
					mTargetIncludedFile = null;
					// Zero-sized Min rows hide the name and size rows when several files are
					// selected.
					rowLayout[0] = new GridLayout(0f, eGridLayoutMode.Min);
					rowLayout[1] = new GridLayout(0f, eGridLayoutMode.Min);
					mHeaderGrid.GridRowLayout = rowLayout;
				}
				else
				{
					mTargetIncludedFile = inclFileQry.First();
					rowLayout[0] = new GridLayout(1f, eGridLayoutMode.StaticPixels);
					rowLayout[1] = new GridLayout(1f, eGridLayoutMode.StaticPixels);
					mHeaderGrid.GridRowLayout = rowLayout;
					GMIncludedFile resource = inclFileQry.FirstOrDefault();
					mFileNameLabel.Caption = resource?.name;
					mFileSizeLabel.Caption = string.Empty;
					// A new lookup starts only when none is in flight; if one for another file is
					// still running, FileSizeCalculateComplete restarts it for the current target
					// when it finishes.
					if (mActiveFilesizeRes == null)
						CalculateFileSize(resource);
				}

				// Whether editing is blocked is decided by the first selected file alone.
				if (inclFileQry.First().IsInPrefabProject())
				{
					mAllButton.Deactivated = mNoneButton.Deactivated = true;
					mPlatformList.DeactivateRecursively(true);
				}
				else
				{
					mAllButton.Deactivated = mNoneButton.Deactivated = false;
					mPlatformList.DeactivateRecursively(false);
				}
			}
		}

		private void FileSizeCalculateComplete(double filesize, GMIncludedFile _resource)
		{
			if (Destroyed)
				return;

			// A result for a file that is no longer the target is dropped and the current target
			// is measured instead; with a null target, as in multi-select, it is simply dropped.
			if (_resource == mTargetIncludedFile)
			{
				// The size arrives in KB; above 1024 KB it is shown in MB, so 2048 becomes 2 and
				// 1536 becomes 1.5.
				if (filesize > 1024)
				{
					filesize /= 1024;
					mFileSizeLabel.LocalisationCaption = "IncludedFile_FileSizeMB";
				}
				else
				{
					mFileSizeLabel.LocalisationCaption = "IncludedFile_FileSizeKB";
				}

				// The "0.##" format gives at most two decimals and no trailing zeros, for example
				// 1.5 rather than 1.50.
				mFileSizeLabel.LocalisationArguments = new string[] { filesize.ToString("0.##") };
			}
			else if (mTargetIncludedFile != null)
				CalculateFileSize(mTargetIncludedFile);
		}

		private void CalculateFileSize(GMIncludedFile _resource)
		{
			// The path is built from the expanded project directory, the resource's filePath and
			// its name.
			string fullFileName = FileAPIPath.Combine(MacroExpansion.Expand("${project_dir}"), _resource.filePath, _resource.name);
			mActiveFilesizeRes = _resource;
			FileSystem.GetFileSize(fullFileName, (result, userData) =>
			{
				// The division is integer division on the long before it becomes a double, so the
				// byte count is cut to whole KB: 1500 bytes gives 1.
				double filesize = ((long)result) / 1024;

				// Cleared before the event fires, so a CalculateFileSize started by the handler
				// keeps its own in-flight marker.
				mActiveFilesizeRes = null;

				OnFileSizeCalculated?.Invoke(filesize, _resource);
			},
			(result, message, userData) =>
			{
				// On failure the size label stays empty, and clearing the marker lets the next
				// SetTargets try again.
				mActiveFilesizeRes = null;

				Log.WriteLine(eLog.ERROR, message);
			}, 0, null);
		}

		#region IInspectorInputGadget Implementation
		public bool IsLengthyInputOperation { get { return false; } }

		public bool BlockShiftShortcuts { get { return false; } }

		public string ValueToString() { return null; }

		public void ValueFromString(string _value) { }

		// Had to implement the interface manually because the callback was apparently broken...
		WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
		/// <summary>
		/// The struct is returned by ref, so subscribers change the stored field rather than a
		/// copy.
		/// </summary>
		public ref WeakEventStruct<InputValueChanged> OnValueChanged { get { return ref m_backing_OnValueChanged; } }

		public bool HookOnValueChanged { get { return true; } }

		public eInspectorCoalesceState CurrentState { get; protected set; }

		public void ChangeInspectorState(eInspectorCoalesceState _state)
		{
			CurrentState = _state;
			// Entering COALESCED recomputes the differing display; any other state restores normal
			// styling on every box and makes them all active.
			if (_state == eInspectorCoalesceState.COALESCED)
			{
				SetDifferingCheckboxState();
			}
			else
			{
				foreach (var item in mPlatformList.Items)
				{
					CheckBox cb = item as CheckBox;
					cb.Inactive = false;
					StyleManager.Set(cb, "ins_checkbox_reset");
				}
			}
		}

		private void InspectorUpdateEvent(bool _forceUpdate)
		{
			// Keeps the differing display current on every inspector update while coalesced.
			if (CurrentState == eInspectorCoalesceState.COALESCED)
			{
				SetDifferingCheckboxState();
			}
		}

		// Stage one: with our current selection, calculate which checkboxes are differring,
		// and collect the bits.
		// This identifies the current (changed bits) on the toggle
		private void SetDifferingCheckboxState()
		{
			// The first target is the reference for each platform bit. For example, with masks 1
			// and 3, bit 0 is on in both and is shown checked normally, while bit 1 differs and is
			// shown checked, inactive and styled as differing, so m_checkboxState becomes 3.
			long ret = 0;
			long newValue = (InspectableInvocationTargets.First() as GMIncludedFile).CopyToMask; ;
			var items = mPlatformList.Items;
			for (int i = 0; i < items.Count; ++i)
			{
				CheckBox item = items[i] as CheckBox;
				int key = (int)item.Tag;
				long platformBit = (1L << key);
				bool isOn = (newValue & platformBit) != 0;
				bool areSame = true;
				// Starts at 1 because target 0 is the reference, and stops at the first
				// disagreement.
				for (int j = 1; j < InspectableInvocationTargets.Count; ++j)
				{
					bool otherIsOn = (((InspectableInvocationTargets[j] as GMIncludedFile).CopyToMask) & platformBit) != 0;
					if (isOn != otherIsOn)
					{
						areSame = false;
						break;
					}
				}
				if (areSame)
				{
					item.SetChecked(isOn);
					item.Inactive = false;
					StyleManager.Set(item, "ins_checkbox_reset");
				}
				else
				{
					// A differing bit is shown checked and is therefore counted in the baseline,
					// so unchecking it later counts as a toggle.
					item.SetChecked(true);
					item.Inactive = true;
					StyleManager.Set(item, "ins_checkbox_differing");
				}
				if (item.Checked)
					ret |= platformBit;
			}
			m_checkboxState = ret;
		}

		// Stage two: now that we've made our input and recorded our selection:
		// - We create a new set of current (changed) checkboxes (currValue, the result of the last user input)
		// - We audit the app targets against the two sets of checkboxes from stage 0 and 1
		// - For each checkbox which is different, we apply changed bits: bit on in current, = one for and -ve of the other for
		//
		// 3 - We update the checkboxes with our new values (set 3)
		// 4 - Set member variable and apply to targets

		private void ApplyChangedBits(long currValue)
		{
			// Compares the baseline with the new checkbox mask bit by bit. For example, with
			// baseline 3 (bit 1 differing), unchecking bit 1 gives currValue 1, so applyOffMask
			// becomes ~2 and each target loses bit 1 while keeping its own bit 0.
			long oldValue = m_checkboxState;
			long newValue = (InspectableInvocationTargets.First() as GMIncludedFile).CopyToMask; ;

			var items = mPlatformList.Items; // our checkboxes: don't move from above 'items' here!
			// 3
			long applyOnMask = 0;
			// Starting from all ones, the AND below leaves every bit alone except those that were
			// just unchecked.
			long applyOffMask = -1;
			long newBit = 0;
			for (int i = 0; i < items.Count; ++i)
			{
				CheckBox item = items[i] as CheckBox;
				int key = (int)item.Tag;
				long platformBit = (1L << key);
				bool wasOn = (oldValue & platformBit) != 0;
				bool isOn = (currValue & platformBit) != 0;
				if (wasOn != isOn)
				{
					if (isOn)
					{
						// new on
						applyOnMask |= platformBit;
					}
					else // off now
					{
						// new off
						applyOffMask &= ~platformBit;
					}
					// Only toggled boxes are restyled; boxes that were untouched and differing
					// stay inactive.
					item.SetChecked(isOn);
					item.Inactive = false;
					StyleManager.Set(item, "ins_checkbox_reset");
				}
				if (item.Checked)
					newBit |= platformBit;
			}
			// The baseline moves to what is now shown, so the next toggle is measured against it.
			m_checkboxState = newBit;
			// 4
			// apply
			foreach (var incFile in InspectableInvocationTargets)
			{
				var value = incFile as GMIncludedFile;
				long oldMask = value.CopyToMask;
				long newMask = oldMask;
				// A bit lands in at most one of the two masks, so the order of the OR and the AND
				// does not matter.
				newMask |= applyOnMask;  // our newly checked boxes
				newMask &= applyOffMask; // our newly unchecked boxes
				value.CopyToMask = newMask;
			}
		}

		public bool IsExpanded { get; set; }

		public void SetNameAndTooltip(string _name, string _tooltip) { }
		public void SetLocalisedNameAndTooltip(string _name, string _tooltip, params string[] _args) { }

		public bool IsNameGadget(GUIBase _gadget) { return false; }
		#endregion // IInspectorInputGadget
	}
}
