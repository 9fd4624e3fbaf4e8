using System;
using Android.App;
using Android.Content;
using Android.Net;
using GARRITIX.Core;


namespace GARRITIX.Android
{
	//сервисная утилиты для OS платформы Android
	public static class DroidUtils
	{
		//работает ли наш сервис? По имени класса определяет работает ли сервис.
		public static bool isServiceRunning(Context context) 
		{
			// Checks by full class name among all running services, so it works without binding.
			ActivityManager manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
			foreach (ActivityManager.RunningServiceInfo service in manager.GetRunningServices(int.MaxValue)) 
			{
				// Compared exactly, case included, with the service's registered Java class name.
				if ("garritix.android.BackgroundPlayerService".Equals(service.Service.ClassName)) 
				{
					return true;
				}
			}
			return false;
		}


	}
}
