/*
 * Toggles the Visibility flag of ranks held in a shared collection of rank view models, and looks
 * ranks up by code. The flags are set on the Rank objects themselves, so the change is seen by
 * anything else holding those objects.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ObreRo.Model.Ralmenia.response;
using ObreRo.ViewModels.RankPage;

namespace ObreRo.UseCases.Rank
{
    public class RankUseCase
    {
        private readonly ObservableCollection<RankViewModel> _viewModel;

        public RankUseCase(ObservableCollection<RankViewModel> viewModel)
        {
            _viewModel = viewModel;
        }

        public void MakeAllRankInActive()
        {
            _viewModel.Where(r => r.Rank.Visibility)
                .ToList().ForEach(r =>
                {
                    r.Rank.Visibility = false;
                });
        }

        /// <summary>
        /// Does not hide other ranks, so for a single visible rank, call MakeAllRankInActive first.
        /// Codes that can't be parsed or don't match change nothing.
        /// </summary>
        public void MakeRankActive(string rankCode)
        {
            var rank = GetRank(rankCode);

            if (rank == null)
                return;

            rank.Visibility = true;

        }

        public Model.Ralmenia.response.Rank GetRank(string rankCode)
        {
            int code;

            // The code arrives as text. int.TryParse accepts forms such as "12" or " -12 ", and
            // any other text returns null.
            if (!int.TryParse(rankCode, out code))
                return null;

            return _viewModel
                .Where(rankViewModel => rankViewModel.Rank.RankCode.Equals(code))
                .FirstOrDefault()?.Rank;
        }

        /// <summary>
        /// Unlike GetRank, takes a code that is already numeric and never returns null.
        /// </summary>
        public Model.Ralmenia.response.Rank GetActiveRank(int rankCode)
        {
            var rank = _viewModel
                .FirstOrDefault(r => r.Rank.RankCode.Equals(rankCode));

            // Return an empty rank if the rank index get removed out of boundary
            return rank == null ? new Model.Ralmenia.response.Rank() : rank.Rank;
        }
    }
}
