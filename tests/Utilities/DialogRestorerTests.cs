/*
 * Checks that a form registered with the dialog restorer comes back with the bounds it had when
 * last closed. Three forms built the same way are opened and closed in turn, each one seeing what
 * the one before it left behind.
 */
using System.Drawing;
using System.Windows.Forms;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class DialogRestorerTests
    {
        /// <summary>
        /// Every probe gets the same Name and a manual start position, so the location comes from
        /// the form and not from Windows, and it is registered before it is shown.
        /// </summary>
        static Form NewForm()
        {
            Form form = new Form();
            form.Name = "RestoredProbe";
            form.StartPosition = FormStartPosition.Manual;
            DialogRestorer.Register(form);
            return form;
        }

        [Fact]
        public void AClosedFormsPlaceAndSizeComeBackAtItsNextLoad()
        {
            using (Form form = NewForm())
            {
                form.Show();
                form.Bounds = new Rectangle(150, 120, 420, 310);
                form.Close();
            }
            using (Form again = NewForm())
            {
                again.Show();
                Assert.Equal(new Rectangle(150, 120, 420, 310), again.Bounds);
                // A size too small to be a window is not applied.
                again.Size = new Size(30, 30);
                again.Close();
            }
            using (Form third = NewForm())
            {
                third.Show();
                Assert.Equal(new Point(150, 120), third.Location);
                // The location saved at the second close still comes back, but the 30 by 30 size
                // is not restored.
                Assert.NotEqual(new Size(30, 30), third.Size);
                third.Close();
            }
        }
    }
}
