using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARRITIX.Core.Client;
using GARRITIX.Core.Data;
using GARRITIX.Core.Models;

namespace GARRITIX.Core
{
	/// <summary>
	/// The player's queue for the current user, ranking and genres. What plays is recorded in the
	/// played-audios history, which Next and Previous walk; new tracks come from the candidates.
	/// </summary>
	public class Playlist
	{
		const int POPULAR_PAGE = 20;

		WebClient client = new WebClient();
		Queue<string> candidates = new Queue<string>();
		//все когда-либо взятые в кандидаты, чтобы страницы не повторялись
		HashSet<string> taken = new HashSet<string>();
		List<string> disliked;
		//индекс текущей записи в истории; новый плейлист стоит на последней
		int position;
		int popularOffset;
		int recommendationsOffset;

		public Audio CurrentAudio { get; private set; }

		public Playlist()
		{
			var history = DatabaseRepository.GetPlayedAudios();
			position = (history == null ? 0 : history.Count) - 1;
		}

		public async Task<Answer<bool>> SetNewPlaylist()
		{
			disliked = DatabaseRepository.GetAudiosWithDislike();
			AddCandidates(DatabaseRepository.GetAudiosWithColorSelection());
			AddCandidates(DatabaseRepository.GetAudiosWithFirstFourColors());
			AddCandidates(DatabaseRepository.GetAudiosWithFirstTwoColors());

			var error = await AddOnlinePage();
			if (error != null)
				return new Answer<bool>(error);

			if (candidates.Count == 0)
				return new Answer<bool>(new CoreException("Нет композиций для воспроизведения"));

			return new Answer<bool>(true);
		}

		public async Task<Answer<Audio>> NextAudio()
		{
			while (true)
			{
				var history = DatabaseRepository.GetPlayedAudios() ?? new List<string>();
				// Load may throw (the token is renewed and Next called again), so the place moves
				// only after it returns.
				if (position < history.Count - 1)
				{
					var answer = await Load(history[position + 1]);
					position++;
					if (answer != null)
						return answer;
					continue;
				}

				if (candidates.Count == 0)
				{
					var error = await AddOnlinePage();
					if (error != null)
						return new Answer<Audio>(error);
					if (candidates.Count == 0)
						return new Answer<Audio>(new CoreException("Плейлист закончился"));
				}

				var identifier = candidates.Peek();
				var loaded = DatabaseRepository.WasPlayThisTime(identifier) ? null : await Load(identifier);
				candidates.Dequeue();
				if (loaded == null)
					continue;
				if (!loaded.HaveError())
				{
					DatabaseRepository.AddPlayedAudio(identifier);
					position = history.Count;
				}
				return loaded;
			}
		}

		public async Task<Answer<Audio>> PreviousAudio()
		{
			var history = DatabaseRepository.GetPlayedAudios();
			while (HavePrevious())
			{
				var answer = await Load(history[position - 1]);
				position--;
				if (answer != null)
					return answer;
			}
			return new Answer<Audio>(new CoreException("Нет предыдущей композиции"));
		}

		public bool HavePrevious()
		{
			return position > 0;
		}

		public void AddToPlaylist(string identifier)
		{
			DatabaseRepository.AddPlayedAudioToPlace(identifier, position + 1);
		}

		/// <summary>
		/// Null when the track is no longer available, so that the caller moves on.
		/// </summary>
		async Task<Answer<Audio>> Load(string identifier)
		{
			var answer = await client.GetAudioById(identifier);
			if (answer.HaveError())
				return answer;
			if (answer.Content == null)
				return null;
			CurrentAudio = answer.Content;
			return answer;
		}

		void AddCandidates(List<string> identifiers)
		{
			if (identifiers == null)
				return;
			foreach (var identifier in identifiers)
			{
				if ((disliked == null || !disliked.Contains(identifier)) &&
					!DatabaseRepository.WasPlayThisTime(identifier) && taken.Add(identifier))
				{
					candidates.Enqueue(identifier);
				}
			}
		}

		/// <summary>
		/// Adds the next page of popular tracks of each chosen genre and of recommendations; returns
		/// the client's error, if any.
		/// </summary>
		async Task<Exception> AddOnlinePage()
		{
			var genres = DatabaseRepository.GetGenresList();
			if (genres != null)
			{
				foreach (var genre in genres)
				{
					var popular = await client.GetPopular(genre, POPULAR_PAGE, popularOffset);
					if (popular != null && popular.HaveError())
						return popular.Error;
					if (popular != null)
						AddCandidates(popular.Content);
				}
			}
			popularOffset += POPULAR_PAGE;

			var recommended = await client.GetRecommendations(DatabaseRepository.CurrentUserId, recommendationsOffset);
			if (recommended != null && recommended.HaveError())
				return recommended.Error;
			if (recommended != null)
			{
				recommendationsOffset += recommended.Content.Count;
				AddCandidates(recommended.Content);
			}
			return null;
		}
	}
}
