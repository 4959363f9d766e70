namespace PDAChannels
{
	/// <summary>
	/// Summary description for FavCur.
	/// </summary>
	internal class FavCur : Favorites
	{
		public FavCur(string fname, Form1 _form) : base(fname, _form) 
		{
			// Zero interval: currency favourites get no update period.
			updInterval = 0;
		}
	}
}
