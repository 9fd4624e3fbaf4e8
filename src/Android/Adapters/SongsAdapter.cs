/*
 * Shows audio entries as "Artist - Title" rows. The layout inflater is created once from the
 * activity's base context. Count and GetItemId treat a null list as empty or zero. The row id is
 * the entry's AudioId, and GetItem returns null. The Audios property exposes the same list
 * instance passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.Res;
using System.Linq;
using GARRITIX.Core.Models;

namespace GARRITIX.Android.Adapters
{
	public class SongsAdapter:BaseAdapter
	{
		List<Audio> audios;
		Activity activity;
		LayoutInflater inflater;
		public List<Audio> Audios {
			get {
				return audios;
			}
		}

		public SongsAdapter(Activity activity, List<Audio> audios)
		{
			this.activity = activity;
			this.audios = audios;
			inflater = global::Android.Views.LayoutInflater.From(activity.BaseContext);
		}

		public override int Count {
			get {
				if (audios == null)
					return 0;
				return audios.Count;
			}
		}

		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		public override long GetItemId (int position) 
		{
			if (audios == null)
				return 0;

			// For a list with AudioIds [7, 9], position 1 yields id 9.
			var item = audios.ElementAt (position);
			return item.AudioId;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// GetView relies on the list view asking only for positions below Count.
			var item = audios.ElementAt (position);

			var view = convertView;
			if (view == null)
				view = inflater.Inflate (Resource.Layout.listview_song_item, parent, false);

			var tvSongName = view.FindViewById<TextView> (Resource.Id.tvSongName);
			tvSongName.Text = item.Artist+" - "+item.Title;

			return view;
		}

	}
}
