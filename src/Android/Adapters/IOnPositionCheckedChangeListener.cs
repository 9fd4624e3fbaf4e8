/*
 * Callback pair notified when a position becomes checked or becomes unchecked.
 */
namespace GARRITIX.Android.Adapters
{
    public interface IOnPositionCheckedChangeListener
    {
        void OnPositionChecked();

        void OnPositionUnChecked();
    }
}
