/*
 * Pairs a model with the name of one of its properties, as a plain record whose two public fields
 * stay writable.
 */
namespace SolbeTec.MVC
{
    public class ModelPropertyChange
    {
        public ModelPropertyChange( ModelBase _model, string _propName )
        {
            this.Model = _model;
            this.PropertyName = _propName;
        }

        //  The model changing.
        public ModelBase Model;

        //  The property changing.
        public string PropertyName;
    }
}
