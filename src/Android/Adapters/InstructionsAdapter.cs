/*
 * Supplies the five introduction pages from parallel static arrays indexed by page position.
 * Titles, Texts, Icons and IconNames each hold one entry per page. GetItem builds an
 * InstructionFragment from the entries at that position, and the page count starts at the number
 * of titles.
 */
using System;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using GARRITIX.Android;

namespace GARRITIX.Android.Adapters
{

	public class InstructionsAdapter : FragmentPagerAdapter
	{
		/// <summary>
		/// Same markup as the last Texts entry; its img sources are the names that
		/// InstructionFragment.GetDrawable maps.
		/// </summary>
		private const string shareText = "Кнопки \"Нравится\" <img src=\"like.png\"/> и \"Не нравится\" <img src=\"dislike.png\"/> помогают плееру лучше настроиться на Ваше состояние.\n" +
			" Кнопка <img src=\"share.png\"/> отправляет композицию другу или Вам на стену.\n" +
			" Кнопка <img src=\"add.png\"/> добавляет композицию Вам в \"Мои аудиозаписи\" ВКонтакте.";

		private static readonly string[] Titles = new[] {
			"Добро пожаловать \n в музыкальный плеер",
			"Пройдите \n Тест Люшера", 
			"Укажите свои \n предпочтения в музыке",
			"Исследуйте мир музыки",
			"Делитесь с друзьями \n и сохраняйте музыку"			
		};

		private static readonly string[] Texts = new[] {
			"Всего несколько шагов,\n чтобы начать слушать музыку \nпод ваше настроение",
			"Тест Люшера поможет нам\n правильно подобрать для Вас\n музыку к вашему\n настроению",
			"Это даст возможность нам\n ещё более точно подобрать музыку\n под момент",
			"Пользуйтесь поиском, чтобы найти\n музыку, смотрите информацию\n об исполнителе, смахнув экран влево",
			"Кнопки \"Нравится\" <img src=\"like.png\"/> и \"Не нравится\" <img src=\"dislike.png\"/> помогают плееру лучше настроиться на Ваше состояние.\n" +
				" Кнопка <img src=\"share.png\"/> отправляет композицию другу или Вам на стену.\n" +
				" Кнопка <img src=\"add.png\"/> добавляет композицию Вам в \"Мои аудиозаписи\" ВКонтакте."
		};

		/// <summary>
		/// InstructionFragment shows these icons only on pages that are not animated (0 and 3); the
		/// animated pages use GIFs instead.
		/// </summary>
		private static readonly int[] Icons = {
			Resource.Drawable.intro_logo,
			Resource.Drawable.intro_player, // is not used
			Resource.Drawable.intro_genres, // is not used
			Resource.Drawable.intro_info,
			Resource.Drawable.intro_share
		};

		/// <summary>
		/// Asset file names of the GIFs for the animated pages 1, 2 and 4; pages 0 and 3 show a
		/// static icon, so their entries are empty.
		/// </summary>
		public static readonly string[] IconNames = new[] {
			"",
			"intro_lusher.gif",
			"intro_genres.gif",
			"", // is not used
			"intro_share.gif"
		};

		/// <summary>
		/// Starts at 5, the number of titles; SetCount can lower it.
		/// </summary>
		private int _count = Titles != null ? Titles.Length : 0;

		/// <summary>
		/// Constructor used by the Xamarin runtime to wrap an existing Java object from its JNI
		/// handle.
		/// </summary>
		public InstructionsAdapter (IntPtr ptr, JniHandleOwnership ownership) : base(ptr, ownership)
		{
		}

		public InstructionsAdapter (FragmentManager manager) : base(manager)
		{
		}

		public override int Count {
			get {
				return _count;
			}
		}

		public override Fragment GetItem (int position)
		{
			System.Console.WriteLine ("GetItem " + position);
			
			// Position runs from 0 to _count - 1, and _count never exceeds the array lengths, so
			// all four lookups stay in range.
			return InstructionFragment.NewInstance (position, Titles [position], Icons [position], Texts [position], IconNames [position]);
		}

		/// <summary>
		/// Only counts from 1 to the number of titles, five, are taken, so GetItem stays within the
		/// arrays.
		/// </summary>
		public void SetCount (int count)
		{
			if (count > 0 && count <= Titles.Length) {
				_count = count;
				NotifyDataSetChanged ();
			}
		}

		public int GetIconResId (int index)
		{
			// Wraps any non-negative index into the array with modulo; for example, index 7 gives
			// Icons[2].
			return Icons [index % Icons.Length];
		}
	}
}
