/*
 * Holds one flat set of workflow settings as JSON: on/off flags, int identifiers for assigned
 * users, areas and strategy types, and float quantity thresholds. There is no logic, so every
 * value goes out exactly as set. Unset members are serialized as false, 0 or 0.0 rather than
 * omitted, under Newtonsoft's default value handling.
 */
using Newtonsoft.Json;

namespace IntegrationClients.Velnofen
{
	public class VelnofenZoneCompletionWorkflow
	{
		[JsonProperty("isMultiUserAllowed")]
		public bool IsMultiUserAllowed { get; set; }

		/// <summary>
		/// Identifiers are plain int, so a missing key and an explicit 0 read the same; no member
		/// here can express the absence of a value.
		/// </summary>
		[JsonProperty("assignedUserId")]
		public int AssignedUserId { get; set; }

		[JsonProperty("outcomeRealizationStrategyTypeId")]
		public int OutcomeRealizationStrategyTypeId { get; set; }

		[JsonProperty("outcomeSplittingRealizationStrategyTypeId")]
		public int OutcomeSplittingRealizationStrategyTypeId { get; set; }

		[JsonProperty("isEveryAssortmentItemScanInSplitRequired")]
		public bool IsEveryAssortmentItemScanInSplitRequired { get; set; }

		/// <summary>
		/// Keys spelled Completation and Assortemt, here and below, must stay as written in the
		/// attributes to match the payload.
		/// </summary>
		[JsonProperty("isEveryAssortmentItemScanInCompletationRequired")]
		public bool IsEveryAssortmentItemScanInCompletationRequired { get; set; }

		/// <summary>
		/// Thresholds are float, which holds integers exactly only up to 16,777,216; a value of
		/// 16,777,217 reads back as 16,777,216.
		/// </summary>
		[JsonProperty("quantityToDisableEveryItemScanInSplitStep")]
		public float QuantityToDisableEveryItemScanInSplitStep { get; set; }

		[JsonProperty("quantityToDisableEveryItemScanInCompletationStep")]
		public float QuantityToDisableEveryItemScanInCompletationStep { get; set; }

		[JsonProperty("assignedLoadingAreaId")]
		public int AssignedLoadingAreaId { get; set; }

		[JsonProperty("shiftShippingCarriersAfterPacking")]
		public bool ShiftShippingCarriersAfterPacking { get; set; }

		[JsonProperty("autoShiftShippingCarriersAfterPacking")]
		public bool AutoShiftShippingCarriersAfterPacking { get; set; }

		[JsonProperty("printLabelForAssortemtGet")]
		public bool PrintLabelForAssortmentGet { get; set; }

		[JsonProperty("assignedVerificationAreaId")]
		public int AssignedVerificationAreaId { get; set; }

		[JsonProperty("assignedDespatchVerificationZoneId")]
		public int AssignedDespatchVerificationZoneId { get; set; }

		[JsonProperty("assignedCompletedAssortmentAreaId")]
		public int AssignedCompletedAssortmentAreaId { get; set; }

		[JsonProperty("isEveryAssortmentItemScanInPackingRequired")]
		public bool IsEveryAssortmentItemScanInPackingRequired { get; set; }

		[JsonProperty("quantityToDisableEveryItemScanInPacking")]
		public float QuantityToDisableEveryItemScanInPacking { get; set; }

		[JsonProperty("suspendConsolidationUntilCompletation")]
		public bool SuspendConsolidationUntilCompletation { get; set; }

		[JsonProperty("fullReleaseTargetAreaTypeId")]
		public int FullReleaseTargetAreaTypeId { get; set; }

		[JsonProperty("assortmentReleaseTargetAreaTypeId")]
		public int AssortmentReleaseTargetAreaTypeId { get; set; }

		/// <summary>
		/// A bool defaults to false, so leaving it unset sends false for this setting.
		/// </summary>
		[JsonProperty("disableAutomaticOrderShippingOnDocumentCommit")]
		public bool DisableAutomaticOrderShippingOnDocumentCommit { get; set; }

		[JsonProperty("convertStorageCarriersIntoShippingCarriers")]
		public bool ConvertStorageCarriersIntoShippingCarriers { get; set; }

		[JsonProperty("isDifferencesCommitAuthRequired")]
		public bool IsDifferencesCommitAuthRequired { get; set; }
		
	}
}
