/*
 * Gives read-only access to a script model's two flags and reads them from the model on each call
 * instead of keeping copies. The typed accessors and Clone narrow base results to the script
 * types.
 */
using System;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
  /*********************************/
  /*********************************/
  public class GMScript_View : GMResource_View
  {
    private GMScript_Model objectModel { get { return m_pObject as GMScript_Model; } }
    internal override Type ModelType { get { return typeof(GMScript_Model); } }

    public Type parentType { get { return typeof(GMResource_View); } }
    public GMResource_View parent { get { return this; } }

    public bool IsCompatibility { get { return objectModel.IsCompatibility; } }

    public bool IsDnD { get { return objectModel.IsDnD; } }

    public GMScript_View(GMScript_Model _model)
      : base(_model)
    {
    }

    public new GMScript_View Clone()
    {
      return (GMScript_View)base.Clone();
    }
  }

}
