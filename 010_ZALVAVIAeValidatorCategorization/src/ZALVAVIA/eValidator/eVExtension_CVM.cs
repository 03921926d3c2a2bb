/*
 * Checks whether a text or file belongs to an expected category by profiling the text and ranking
 * it against stored category profiles. Initialize builds the Extension helper from MEF-imported
 * data and must run before ValidateCategory. ValidateCategory resolves parameters, picks a
 * tokenizer, profiler and ranker for the chosen algorithm and passes them to Compare. Category
 * profiles are read once per algorithm from a folder tree of XML files and cached in static lazies
 * shared by all instances.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.Categorization.Interfaces;
using ZALVAVIA.eValidator.Categorization.Profiler;
using ZALVAVIA.eValidator.Categorization.Profiles;
using ZALVAVIA.eValidator.Categorization.Rankers;
using ZALVAVIA.eValidator.Categorization.Tokenizers;

namespace ZALVAVIA.eValidator
{
	public class eVExtension_CVM
	{
		/// <summary>
		/// The Info and Error overloads that take a callback build their message only when that log
		/// level is enabled.
		/// </summary>
		private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_CVM>);
		private static ILog Logger => LoggerLazy.Value;
		/// <summary>
		/// Each tree loads on first access from Repositories\CVM\Profiles\&lt;algorithm folder&gt;
		/// under Config.ConfigPath. Lazy in its default mode runs the loader once and rethrows a
		/// failure, such as a missing folder, on every later access.
		/// </summary>
		private static readonly Lazy<Dictionary<string, List<TokenProbabilityProfile>>> _ngramProfilesLazy = new Lazy<Dictionary<string, List<TokenProbabilityProfile>>>(() => LoadCategoryProfiles<TokenProbabilityProfile>(Path.Combine(Config.ConfigPath, $@"Repositories\CVM\Profiles", PROFILES_DIR_NGRAM)));
		private static readonly Lazy<Dictionary<string, List<TokenCountProfile>>> _shortWordsProfilesLazy = new Lazy<Dictionary<string, List<TokenCountProfile>>>(() => LoadCategoryProfiles<TokenCountProfile>(Path.Combine(Config.ConfigPath, $@"Repositories\CVM\Profiles", PROFILES_DIR_SHORT_WORDS)));
		private static Dictionary<string, List<TokenProbabilityProfile>> NgramProfiles => _ngramProfilesLazy.Value;
		private static Dictionary<string, List<TokenCountProfile>> ShortWordsProfiles => _shortWordsProfilesLazy.Value;

		#pragma warning disable 0649
		[Import]
		CompositionContainer _myCC;
		[Import]
		private IProfileData _profileData;
		[Import]
		private IWorkflowRuntimeData _runtimeData;
		[Import]
		private ILicenseData _licenseData;
		/// <summary>
		/// Null until Initialize runs; ValidateCategory depends on it throughout.
		/// </summary>
		Extension Extension;
		#pragma warning restore 0649

		#region Metadata
		private const string CATEGORY = "Content Validation Module";
		private const string SUBJECT = "General";
		#endregion

		#region Parameters
		// ReSharper disable InconsistentNaming
		const string P_EXPECTED_CATEGORY = "expected_category";
		const string P_INPUT_FILE = "input_file";
		const string P_INPUT_TEXT = "input_text";
		const string P_ALGORITHM = "algorithm";
		const string P_PARENT_CATEGORY = "parent_category";
		const string P_MAX_TOKEN_LENGTH = "max_token_length";
		const string P_TOKEN_COUNT = "token_count";
		const string P_MIN_CONFIDENCE = "min_confidence";
		const string P_MIN_DIFFERENCE = "min_difference";
		const string P_REPORT_ERROR = "report_error";
		const string P_SAVE_CONFIDENCE_TO = "save_confidence_to";
		const string P_SAVE_VALID_TO = "save_valid_to";
		const string P_SAVE_RANKING_TO = "save_ranking_to";
		const string P_SAVE_RANK_TO = "save_rank_to";
		const string P_SAVE_ERROR_TO = "save_error_to";
		const string P_CREATE_FINDING_IF_INVALID = "create_finding_if_invalid";
		// ReSharper restore InconsistentNaming

		const string ALGORITHM_NGRAM = "ngram";
		const string ALGORITHM_SHORT_WORDS = "shortwords";
		const string VARIABLE_RESULT = "CVM.probability";
		const string VARIABLE_VALID = "CVM.valid";
		const string PROFILES_DIR_NGRAM = "ngram";
		const string PROFILES_DIR_SHORT_WORDS = "shortWords";
		#endregion

		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = "eCTD")]
		public void Initialize(string context = null)
		{
			// Uses the imported _profileData and _runtimeData, so composition must have completed
			// first.
			Extension = new Extension(_profileData, _runtimeData);
		}

		[Export("MethodExport")]
		[WorkflowExtensionExport(Id = "{9e0bcebf-2c34-49d2-a0b0-420b537e2a75}", Category = CATEGORY, Subject = "Language/Category validation", Check = "Validate Category", Parameters = "expected_category,input_file,input_text,algorithm,parent_category,max_token_length,token_count,min_confidence,min_difference,report_error,save_confidence_to,save_valid_to,save_error_to,save_ranking_to,save_rank_to,create_finding_if_invalid", LicKey = "eCTD")]
		public void ValidateCategory(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
		{
			int implId = Extension.GetActionParamsIndex(activity, modParams);
			Dictionary<string, ActionParam> action = activity.Implementations[implId].ActionParameters;

			string expectedCategory = Extension.GetParamResolved(P_EXPECTED_CATEGORY, action, modParams, false);

			// Missing or unparsable numbers fall back to defaults: max_token_length 4, token_count
			// 300, min_confidence 20 and min_difference 5. The two thresholds are percentage
			// points because confidence is the score times 100.
			if (!int.TryParse(Extension.GetParamResolved(P_MAX_TOKEN_LENGTH, action, modParams, false), out int maximumLengthOfValidToken))
			{
				maximumLengthOfValidToken = 4;
			}

			if (!int.TryParse(Extension.GetParamResolved(P_TOKEN_COUNT, action, modParams, false), out int tokenCount))
			{
				tokenCount = 300;
			}

			if (!double.TryParse(Extension.GetParamResolved(P_MIN_CONFIDENCE, action, modParams, false), out double minConfidence))
			{
				minConfidence = 20;
			}

			if (!double.TryParse(Extension.GetParamResolved(P_MIN_DIFFERENCE, action, modParams, false), out double minDifference))
			{
				minDifference = 5;
			}

			bool reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, action, modParams, "false"));
			// Validity and confidence default to the CVM.valid and CVM.probability variable names;
			// ranking and rank are only written when a name is given.
			string saveValidTo = Extension.GetParamResolved(P_SAVE_VALID_TO, action, modParams, false, VARIABLE_VALID);
			string saveConfidenceTo = Extension.GetParamResolved(P_SAVE_CONFIDENCE_TO, action, modParams, false, VARIABLE_RESULT);
			string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, action, modParams, false);
			string saveRankingTo = Extension.GetParamResolved(P_SAVE_RANKING_TO, action, modParams, false);
			string saveRankTo = Extension.GetParamResolved(P_SAVE_RANK_TO, action, modParams, false);
			bool createFindingIfInvalid = Misc.BoolFromString(Extension.GetParamResolved(P_CREATE_FINDING_IF_INVALID, action, modParams, false, "true"));

			string inputText = Extension.GetParamResolved(P_INPUT_TEXT, action, modParams, false);
			string filePath = Extension.GetParamResolved(P_INPUT_FILE, action, modParams, false);

			// Inline text takes priority, and the file is read only when no text was given and the
			// file exists, so a missing file falls through to the no-text error below.
			if (string.IsNullOrWhiteSpace(inputText) && File.Exists(filePath))
			{
				inputText = File.ReadAllText(filePath);
			}

			if (string.IsNullOrWhiteSpace(inputText))
			{
				Extension.HandleError(activity, implId, saveValidTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_cvm_no_text_input", "No text to validate. {0}", string.IsNullOrWhiteSpace(filePath) ? "" : filePath));
				return;
			}

			//Params with default values
			string parentCategory = Extension.GetParamResolved(P_PARENT_CATEGORY, action, modParams, false);
			string algorithm = Extension.GetParamResolved(P_ALGORITHM, action, modParams, false, ALGORITHM_SHORT_WORDS).ToLowerInvariant();

			Logger.Info(handler => handler("CVM Starting validation for \"{0}\"", filePath));
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			//Classify
			List<Tuple<string, double>> rankings;
			switch (algorithm)
			{
				case ALGORITHM_NGRAM:
					// Enumerable.Range takes a start and a count, so a maximum of 4 gives n-gram
					// lengths 2, 3, 4 and 5.
					NGramUnderscoreFillTokenizer nGramTokenizer = new NGramUnderscoreFillTokenizer(Enumerable.Range(2, maximumLengthOfValidToken));
					TokenProbabilityProfiler probabilityProfiler = new TokenProbabilityProfiler(tokenCount);
					TokenPercentageRanker percentageRanker = new TokenPercentageRanker();
					// parent_category must match a folder key built by LoadCategoryProfiles; an
					// unknown key makes the indexer throw KeyNotFoundException.
					rankings = Compare(NgramProfiles[parentCategory], inputText, nGramTokenizer, probabilityProfiler, percentageRanker);
					break;
				case ALGORITHM_SHORT_WORDS:
					// Words longer than the maximum are dropped rather than cut, and no binding or
					// extra breaking characters are used.
					WordTokenizer wordTokenizer = new WordTokenizer(maximumLengthOfValidToken, new char[0], new char[0]);
					TokenCountProfiler tokenCountProfiler = new TokenCountProfiler(tokenCount);
					PercentageContainedRanker percentageContainedRanker = new PercentageContainedRanker();
					// Each category scores the share of the document's token counts whose tokens
					// appear in that category's profile, sorted highest first.
					rankings = Compare(ShortWordsProfiles[parentCategory], inputText, wordTokenizer, tokenCountProfiler, percentageContainedRanker);
					break;
				default:
					Extension.HandleError(activity, implId, saveValidTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_cvm_invalid_algorithm", "\"{0}\" is not a valid algorithm", algorithm));
					return;
			}

			//Rankings are descending, calculate difference between rank1 and expected category
			StringBuilder sb = new StringBuilder();
			int indexRank = 1;
			int expectedRank = 0;
			double confidence = 0d;
			foreach (Tuple<string, double> ranking in rankings)
			{
				// Each entry adds "rank;name;score;" with the score in invariant culture, for
				// example "1;de;0.62;2;en;0.4;".
				sb.Append(indexRank).Append(";").Append(ranking.Item1).Append(";").Append(ranking.Item2.ToString(CultureInfo.InvariantCulture)).Append(';');

				// The match is case-insensitive; if several categories share the name, the last
				// one sets the rank and confidence, while the rank variable is written for each
				// match.
				if (ranking.Item1.Equals(expectedCategory, StringComparison.InvariantCultureIgnoreCase))
				{
					expectedRank = indexRank;
					confidence = ranking.Item2 * 100;
					if (!string.IsNullOrWhiteSpace(saveRankTo))
					{
						Extension.SetVariable(saveRankTo, expectedRank);
					}
				}
				indexRank++;
			}
			// Rank 0 means no ranked category matched, which also covers an empty profile list.
			if (expectedRank == 0)
			{
				Extension.HandleError(activity, implId, saveValidTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_cvm_invalid_category", "The expected category \"{0}\" is unknown", expectedCategory));
				return;
			}

			string rankingsString = sb.ToString();
			// && binds tighter than ||, so the result is invalid when confidence is below
			// minConfidence, or when another category ranks first and leads by more than
			// minDifference points. With the defaults, a top score of 0.62 and an expected score
			// of 0.55 give 7 > 5, which is invalid, while 0.59 gives 3. rankings[0] exists because
			// a match was found.
			bool isInvalid = confidence < minConfidence || expectedRank != 1 && rankings[0].Item2 * 100 - confidence > minDifference;

			if (!string.IsNullOrWhiteSpace(saveRankingTo))
			{
				Extension.SetVariable(saveRankingTo, rankingsString);
			}
			if (!string.IsNullOrWhiteSpace(saveConfidenceTo))
			{
				Extension.SetVariable(saveConfidenceTo, confidence);
			}
			if (!string.IsNullOrWhiteSpace(saveValidTo))
			{
				Extension.SetVariable(saveValidTo, !isInvalid);
			}

			if (isInvalid && createFindingIfInvalid)
			{
				Extension.FindingPDF(activity, implId, filePath, null, false, $"Please check the language of the file \"{filePath}\" manually.");
			}

			stopwatch.Stop();
			Logger.Info(handler => handler("CVM Finished validation for \"{0}\" with a certainty of {1} after a time of {2}", filePath, confidence, stopwatch.Elapsed));
			Logger.Info(handler => handler("CVM Ranking for \"{0}\": {1}", filePath, rankingsString));
		}

		/// <summary>
		/// Builds one profile of the document text, ranks the category profiles against it and
		/// keeps each category's Name with its score, in the ranker's order.
		/// </summary>
		private List<Tuple<string, double>> Compare<TProfile>(List<TProfile> categoryProfiles, string documentText, ITokenizer tokenizer, IProfiler<TProfile> profiler, IRanker<TProfile> ranker) where TProfile : IProfile
		{
			TProfile documentProfile = profiler.CreateProfile("DocumentProfile", tokenizer, documentText);
			return ranker.Rank(categoryProfiles, documentProfile).Select(rank => Tuple.Create(rank.Item1.Name, rank.Item2)).ToList();
		}

		/// <summary>
		/// Walks the folder tree from storagePath and returns one list per folder, keyed by its
		/// path below storagePath with a trailing backslash; the root folder uses the empty string.
		/// </summary>
		private static Dictionary<string, List<TProfile>> LoadCategoryProfiles<TProfile>(string storagePath) where TProfile : IProfile
		{
			Dictionary<string, List<TProfile>> allProfiles = new Dictionary<string, List<TProfile>>();
			LoadCategoryProfiles(allProfiles, storagePath, string.Empty);
			Logger.Info("CVM Successfully loaded Profiles");
			return allProfiles;
		}

		private static void LoadCategoryProfiles<TProfile>(Dictionary<string, List<TProfile>> allProfiles, string storagePath, string parentCategory) where TProfile : IProfile
		{
			// rootPath stays fixed so that each recursive call combines the root with the full
			// relative key instead of nesting paths twice.
			string rootPath = storagePath;
			if (!string.IsNullOrWhiteSpace(parentCategory))
			{
				storagePath = Path.Combine(storagePath, parentCategory);
			}
			else
			{
				parentCategory = string.Empty;
			}

			if (!Directory.Exists(storagePath))
			{
				throw new ArgumentException();
			}

			DirectoryInfo directoryInfo = new DirectoryInfo(storagePath);
			FileInfo[] profileFiles = directoryInfo.EnumerateFiles("*.profile", SearchOption.TopDirectoryOnly).ToArray();
			List<TProfile> profiles = new List<TProfile>(profileFiles.Length);
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TProfile));
			// If a file fails to open or deserialize, the error is logged, the profiles read
			// before it are still stored, and the later files in that folder are skipped.
			try
			{
				foreach (FileInfo profileFile in profileFiles)
				{
					using (FileStream fs = profileFile.OpenRead())
					using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fs))
					{
						profiles.Add((TProfile) serializer.Deserialize(reader));
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error(handler => handler("CVM Unable to load Profiles from {0}.", storagePath), e);
			}
			allProfiles.Add(parentCategory, profiles);

			foreach (DirectoryInfo subDirectoryInfo in directoryInfo.EnumerateDirectories())
			{
				// The key grows by folder name plus a backslash, for example "A\" and then "A\B\",
				// and serves both as the dictionary key and as the path below rootPath.
				LoadCategoryProfiles(allProfiles, rootPath, parentCategory + subDirectoryInfo.Name + "\\");
			}
		}
	}

	/// <summary>
	/// Local internationalization definitions
	/// </summary>
	public class LocalDef
	{
		/// <summary>
		/// These values equal the keys that ValidateCategory passes as literals to
		/// I18N.AddWrapperWithDefault.
		/// </summary>
		public const string I18N_TXT_RPT_CVM_NO_TEXT_INPUT = "i18n_txt_rpt_cvm_no_text_input";
		public const string I18N_TXT_RPT_CVM_INVALID_ALGORITHM = "i18n_txt_rpt_cvm_invalid_algorithm";
		public const string I18N_TXT_RPT_CVM_INVALID_CATEGORY = "i18n_txt_rpt_cvm_invalid_category";
	}
}
