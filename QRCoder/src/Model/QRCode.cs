/*
 * Data for one code, with SaveToStore and DeleteFromStore forwarding to the owning Model's list.
 * The back-reference is left out of serialization, so loaded codes must have it reassigned, as
 * FindCodeFromId does.
 */
using System;
using Polenter.Serialization;

namespace QRCoder.Model
{
    public class QRCode
    {
        public QRCode()
        {

        }

        public bool Selected { set; get; }
        public string Name { set; get; }
        public string FriendlyText { set; get; }
        public QRType Type { set; get; }
        public string QrText { set; get; }
        public DateTime LastChanged { set; get; }
        public string id { set; get; }
        [ExcludeFromSerialization]
        public Model _model { set; get; }

        public void SaveToStore()
        {
            _model.Save(this);
        }

        public void DeleteFromStore()
        {
            _model.Delete(this);
        }
    }
}
