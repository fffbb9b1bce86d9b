/*
 * Read-only view of a sequence model that exposes only playbackSpeed, taken straight from the
 * model's getter; unlike the controller it has no setters, so nothing here checks the lock.
 */
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
public class GMSequence_View : GMResource_View
{
    #region Constructors

    public GMSequence_View(GMSequence_Model _model) :
      base(_model)
    { }

    #endregion

    #region MVC methods

    new public GMSequence_View Clone()
    {
      return (GMSequence_View)base.Clone();
    }

    #endregion

    #region Model Shortcut

    /// <summary>
    /// Yields null if m_pObject is not a sequence model, making playbackSpeed throw
    /// NullReferenceException.
    /// </summary>
    private GMSequence_Model objectModel {
      get { return m_pObject as GMSequence_Model; }
    }

    internal override System.Type ModelType {
      get { return typeof(GMSequence_Model); }
    }

    #endregion

    #region Inheritance

    public System.Type parentType { get { return typeof(GMResource_View); } }

    public GMResource_View parent { get { return this; } }

    #endregion

    #region Non-inspectable variables
    public float playbackSpeed {
      get {
        return objectModel.playbackSpeed;
      }      
    }
    #endregion  
  }
}
