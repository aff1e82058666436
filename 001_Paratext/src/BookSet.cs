/*
 * A set of books kept as a string of '0' and '1', one character a book: position n-1 stands for
 * book n, as a project's BooksPresent setting stores it.
 */
using System.Collections.Generic;
using System.Text;

namespace Paratext
{
	public class BookSet
	{
		private StringBuilder books;

		public BookSet(string booksPresent)
		{
			books = new StringBuilder(booksPresent);
		}

		public BookSet(BookSet other)
		{
			books = new StringBuilder(other.Books);
		}

		public string Books
		{
			get { return books.ToString(); }
		}

		public bool IsSelected(int bookNum)
		{
			return bookNum >= 1 && bookNum <= books.Length && books[bookNum - 1] == '1';
		}

		public IEnumerable<int> SelectedBookNumbers()
		{
			for (int i = 0; i < books.Length; i++)
				if (books[i] == '1')
					yield return i + 1;
		}

		/// <summary>
		/// Marks the book present, lengthening the string with '0's when it is too short.
		/// </summary>
		public void Add(int bookNum)
		{
			while (books.Length < bookNum)
				books.Append('0');
			books[bookNum - 1] = '1';
		}

		public void Add(string bookId)
		{
			Add(Canon.BookIdToNumber(bookId));
		}

		public void Remove(int bookNum)
		{
			if (bookNum >= 1 && bookNum <= books.Length)
				books[bookNum - 1] = '0';
		}
	}
}
