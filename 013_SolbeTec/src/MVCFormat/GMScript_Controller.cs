/*
 * Exposes a script model's IsCompatibility and IsDnD flags to the inspector. The getters read the
 * model on every access, and the setters forward a value only while the model is not locked. The
 * typed accessors narrow the base object and its view to the script types.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
  /*********************************/
  /*********************************/

  [InspectableAttribute("GMScript", null, 225, IsLocalised = false)]
  public class GMScript_Controller : GMResource_Controller
  {
    private GMScript_Model objectModel { get { return m_pObject as GMScript_Model; } }
    internal override Type ModelType { get { return typeof(GMScript_Model); } }
    // Return the correct View type from the base.
    public GMScript_View view { get { return m_pObject.view as GMScript_View; } }

    #region Inspectable Properties

    // Expose the Inspectable Properties

    [Inspectable("IsCompatibility", "Inspector_Tooltip_IsCompatibility", 254, IsLocalised = false)]
    public bool IsCompatibility
    {
      get
      {
        return objectModel.IsCompatibility;
      }
      set
      {
        // The model's own setter also ignores deleted models and unchanged values, so a write that
        // passes this check can still change nothing.
        if(!objectModel.locked)
          objectModel.IsCompatibility = value;
      }
    }

    [Inspectable("IsDnD", "Inspector_Tooltip_IsDnD", 264, IsLocalised = false)]
    public bool IsDnD
    {
      get
      {
        return objectModel.IsDnD;
      }
      set
      {
        if(!objectModel.locked)
          objectModel.IsDnD = value;
      }
    }

    #endregion Inspectable Properties

    #region IMVCBaseInterface Implementation

    public Type parentType { get { return typeof(GMResource_Controller); } }
    /// <summary>
    /// Returns this same instance, typed as the base controller.
    /// </summary>
    public GMResource_Controller parent { get { return this; } }

    #endregion IMVCBaseInterface Implementation

    public GMScript_Controller(GMScript_Model _model)
      : base(_model)
    {
    }

    /// <summary>
    /// Hides the base Clone with a typed version, and the cast throws if the base copy is not a
    /// GMScript_Controller.
    /// </summary>
    public new GMScript_Controller Clone()
    {
      return (GMScript_Controller)base.Clone();
    }
  }
}
