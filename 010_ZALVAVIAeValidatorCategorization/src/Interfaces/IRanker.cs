/*
 * Contract for scoring a pair of profiles with Similarity and for ordering categories against one
 * profile with Rank.
 */
using System;
using System.Collections.Generic;

namespace ZALVAVIA.eValidator.Categorization.Interfaces
{
    public interface IRanker<TProfile> where TProfile : IProfile
    {
        List<Tuple<TProfile, double>> Rank(IEnumerable<TProfile> categories, TProfile profile);
        double Similarity(TProfile profileA, TProfile profileB);
    }
}
