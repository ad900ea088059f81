/*
 * Holds the list of saved codes, which MainViewModel serializes as a whole, and creates new codes
 * stamped with a fresh GUID id and a back-reference to this model. Save and Delete only change the
 * list and never write to storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QRCoder.Model
{
    public class Model
    {
        public Model()
        {

        }

        public QRType SelectedType { set; get; }

        private List<QRCode> _codes;
        /// <summary>
        /// Created lazily, so a deserialized model without a list still returns an empty one.
        /// </summary>
        public List<QRCode> Codes
        {
            get
            {
                if (_codes == null)
                {
                    _codes = new List<QRCode>();
                }
                return _codes;
            }

            set
            {
                _codes = value;
            }
        }

        public QRCode CreateCode(QRType type)
        {
            return new QRCode() { Type = type, LastChanged = DateTime.Now, id = Guid.NewGuid().ToString(), _model = this };
        }

        public void Save(QRCode code)
        {
            // QRCode has no Equals override, so Contains compares references, and saving the same
            // object twice adds it once.
            if (!Codes.Contains(code))
            {
                Codes.Add(code);
            }         
        }
        public void Delete(QRCode code)
        {
            if (Codes.Contains(code))
            { 
                Codes.Remove(code);
            }
        }
    }
}
