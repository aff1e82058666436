/*
 * Saves a form's window state when it closes and reapplies it when it loads. It does this by
 * hooking both events and storing a DialogState through Memento under the form's type and a key
 * built from its Name.
 */
using System.Windows.Forms;
namespace Utilities
{
    public static class DialogRestorer
    {
        public static void Register(Form theForm)
        {
            theForm.Load += new System.EventHandler(OnLoad);
            theForm.FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnClosing);
        }

        private static string GetFormKey(Form form)
        {
            // Forms of the same type but with different Names keep separate saved states.
            return form.Name + "_SavedDialogState";
        }

        public static void OnLoad(object sender, System.EventArgs e)
        {
            Form form = sender as Form;
            DialogState state = Memento.Get<DialogState>(form.GetType(), GetFormKey(form));
            state.ApplyTo(form);
        }

        public static void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            Form form = sender as Form;
            Memento.Set<DialogState>(form.GetType(), GetFormKey(form), new DialogState(form));
        }
    }
}
