/*
 * The dialog of Project > Delete Books: it lists the books present in a project, by their
 * 3-letter ids, each with a check box, and gives the books checked as a BookSet when the user
 * presses Delete (DialogResult.OK).
 */
using System.Windows.Forms;

namespace Paratext
{
	public class DeleteBooksForm : Form
	{
		private readonly CheckedListBox uiBooks = new CheckedListBox();

		public DeleteBooksForm(ScrText scrText)
		{
			Name = "DeleteBooksForm";
			Text = "Delete Books: " + scrText.Name;
			StandardDialog.Fix(this);

			uiBooks.Dock = DockStyle.Fill;
			uiBooks.CheckOnClick = true;
			uiBooks.IntegralHeight = false;
			foreach (int bookNum in scrText.BooksPresentSet.SelectedBookNumbers())
				uiBooks.Items.Add(Canon.BookNumberToId(bookNum));
			Controls.Add(uiBooks);

			StandardDialog.AddButtons(this, "delete", "Delete");

			FunctionalityLimiter.Default.SetupForm(this);
		}

		/// <summary>
		/// The books checked.
		/// </summary>
		public BookSet SelectedBooks
		{
			get
			{
				BookSet books = new BookSet("");
				foreach (string bookId in uiBooks.CheckedItems)
					books.Add(bookId);
				return books;
			}
		}
	}
}
