/*
 * Feeds a three-page pager. Pages 0 and 1 are built from the stored artist info, and page 2 from
 * the stored audio. The two setters only replace the stored values, which GetItem reads when it
 * next builds a page.
 */
using System;

using Android.Support.V4.App;
using Android.Support.V4.View;
using GARRITIX.Core.Models;

namespace GARRITIX.Android.Adapters
{
	public class InfoPagerAdapter:FragmentStatePagerAdapter
	{
		public ArtistInfo curInfo;
		public Audio curAudio;

		public InfoPagerAdapter (FragmentManager fm, ArtistInfo info, Audio audio) : base(fm)
		{
			curInfo = info;
			curAudio = audio;
		}

		public void SetCurrentAudio(Audio audio){
			this.curAudio = audio;
		}

		public void SetCurrentInfo(ArtistInfo info){
			this.curInfo = info;
		}

		/// <summary>
		/// Any position outside 0 to 2 returns null; Count keeps the pager inside that range.
		/// </summary>
		public override Fragment GetItem (int pos)
		{
			switch (pos) {
			case 0:
				Console.WriteLine ("case 0");
				return Fragments.ArtistFragment.GetInstance (curInfo);

			case 1:
				Console.WriteLine ("case 1");
				return Fragments.AboutFragment.GetInstance (curInfo);

			case 2:
				Console.WriteLine ("case 2");
				return Fragments.SongsFragment.GetInstance (curAudio);

				default:
				return null;
			}
		
		}
		public override int Count {
			get {
				return 3;
			}
		}
	}
}
