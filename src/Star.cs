using System;
using System.Drawing;
namespace RalsaLio
{
	/// <summary>
	/// Picks a fresh random position only while existence is false, within the width and height
	/// given at construction.
	/// </summary>
	public class Star
	{
		private Color oldColor;
		private Color currentColor;
		private int X;
		private int Y;
		private int lifeTicks;
		private bool existence;
		private int startX;
		private int startY;
		private int w;
		private int h;
		private Random rand;
		// One time-based generator seeds every star's own, so stars made in the same tick differ.
		private static Random seeds = new Random();
		public Star( int stX, int stY, int width, int height )
		{
			existence = false;
			w = width;
			h = height;
			rand = new Random( seeds.Next() );
		}//Constructor
		public void DrawStar( ref Graphics g )
		{
			if( !existence )
			{
				// rand.Next(w) gives 0 to w - 1, so the position always falls inside that area.
				X = rand.Next( w );
				Y = rand.Next( h );
			}
		}//DrawStar
	}//Star
}//namespace
