/*
 * Callback contract for reporting playback position, asking whether updates are needed, and
 * passing media errors.
 */
using Android.Media;

namespace GARRITIX.Android.Activities
{
	public interface IProgressUpdate
	{
		void UpdateProgress(int currentPosition);

		bool NeedToUpdate();

		void OnError(MediaError error, int extra);

	}
}
