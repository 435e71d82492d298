/*
 * Holds one activation's product info, key and dialog outcome as a mutable payload for the
 * activation event.
 */
using System.Windows.Forms;
using Devart.Shell;

namespace ActivationPayload
{
    internal class ActivationArgs
    {
        private IProductInfo productInfo;
        /// <summary>
        /// Defaults to DialogResult.None until a handler sets it.
        /// </summary>
        private DialogResult dialogResult;

        public IProductInfo GetProductInfo()
        {
            return productInfo;
        }

        public void SetProductInfo(IProductInfo value)
        {
            productInfo = value;
        }

        public string ActivationKey { get; set; }

        public DialogResult GetDialogResult()
        {
            return dialogResult;
        }

        public void SetDialogResult(DialogResult value)
        {
            dialogResult = value;
        }
    }
}
