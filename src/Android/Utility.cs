/*
 * Turns an implicit service intent into an explicit one aimed at the single service that resolves
 * it.
 */
using Android.Content;
using Android.Content.PM;
namespace GARRITIX.Android
{
    public class Utility
    {
        public static Intent MakeExplicit(Context context, Intent implicitIntent)
        {
            var pm = context.PackageManager;
            var resolveInfoList = pm.QueryIntentServices(implicitIntent, 0);
            // Returns null unless exactly one service matches; zero matches and two matches both
            // give null.
            if (resolveInfoList == null || resolveInfoList.Count != 1)
                return null;
            var serviceInfo = resolveInfoList[0];
            var packageName = serviceInfo.ServiceInfo.PackageName;
            var className = serviceInfo.ServiceInfo.Name;
            var component = new ComponentName(packageName, className);

            // Copies the original intent so its action and extras stay, then pins it to the
            // resolved component.
            var explicitIntent = new Intent(implicitIntent);
            explicitIntent.SetComponent(component);

            return explicitIntent;
        }
    }
}
