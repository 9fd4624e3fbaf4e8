/*
 * ArrayAdapter of genre names that shows a checkmark on each row whose name is in the public
 * chosenItems list, which the activity edits directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace GARRITIX.Android.Adapters
{
	public class ChooseGenresAdapter : ArrayAdapter<string> 
	{
		Context context;
		List<string> items;
		public List<string> chosenItems;
		private LayoutInflater mInflater;

		public ChooseGenresAdapter( Context context ,int resource, List<string> items) :base(context, resource, items)
		{
			this.context = context;
			this.items = items;
			this.chosenItems= new List<string>();
			mInflater = (LayoutInflater)context.GetSystemService (Context.LayoutInflaterService);
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView;

			// A recycled row is reused and only new rows are inflated. The checkmark is therefore
			// set both ways below, so a reused row does not keep the previous row's state.
			if (view == null) {
				view = mInflater.Inflate (Resource.Layout.chooseGenres_itemlayout, parent, false);
			}

			string item = items.ElementAt (position);

			TextView tvItem = view.FindViewById<TextView> (Resource.Id.itemText);
			tvItem.Text = items.ElementAt (position);

			ImageView ivCheckMark = view.FindViewById<ImageView> (Resource.Id.checkMark);

			// Contains does a linear, case-sensitive match against the name.
			if (chosenItems.Contains (item)) {
				ivCheckMark.Visibility = ViewStates.Visible;
			} else {
				ivCheckMark.Visibility = ViewStates.Invisible;
			}

			return view;
		}

	}
}
