namespace Parsing
{
    /// <summary>
    /// The data items of reported results: each is the name callers give it; the short names stand
    /// as they are, their texts being hidden.
    /// </summary>
    internal static class QueueStatisticNames
    {
        public const string Capacity = nameof(Capacity);
        public const string CapacityAllocated = nameof(CapacityAllocated);
        public const string CapacityScheduled = nameof(CapacityScheduled);
        public const string CapacityUtilized = nameof(CapacityUtilized);
        public const string CostPerItem = nameof(CostPerItem);
        public const string Default = nameof(Default);
        public const string DefaultDataItem = nameof(DefaultDataItem);
        public const string FailureTime = nameof(FailureTime);
        public const string HoldingCost = nameof(HoldingCost);
        public const string NumberBalked = nameof(NumberBalked);
        public const string NumberEntered = nameof(NumberEntered);
        public const string NumberExited = nameof(NumberExited);
        public const string NumberInSystem = nameof(NumberInSystem);
        public const string NumberReneged = nameof(NumberReneged);
        public const string State = nameof(State);
        public const string TimeInSystem = nameof(TimeInSystem);
        public const string TotalCost = nameof(TotalCost);
        public const string TotalVolumeIn = nameof(TotalVolumeIn);
        public const string TotalVolumeOut = nameof(TotalVolumeOut);
        public const string TotalWeightIn = nameof(TotalWeightIn);
        public const string TotalWeightOut = nameof(TotalWeightOut);
        public const string TravelDistance = nameof(TravelDistance);
        public const string Value = nameof(Value);
        public const string bJJ = nameof(bJJ);
        public const string bJK = nameof(bJK);
        public const string bJL = nameof(bJL);
        public const string bJN = nameof(bJN);
        public const string bJO = nameof(bJO);
        public const string bJQ = nameof(bJQ);
        public const string bJR = nameof(bJR);
        public const string bJS = nameof(bJS);
        public const string bJV = nameof(bJV);
        public const string bJX = nameof(bJX);
        public const string bJY = nameof(bJY);
        public const string bJZ = nameof(bJZ);
        public const string bJi = nameof(bJi);
        public const string bJj = nameof(bJj);
        public const string bJk = nameof(bJk);
        public const string bJl = nameof(bJl);
        public const string bJp = nameof(bJp);
        public const string bJq = nameof(bJq);
        public const string bJr = nameof(bJr);
        public const string bJs = nameof(bJs);
        public const string bJv = nameof(bJv);
        public const string bJw = nameof(bJw);
        public const string bJx = nameof(bJx);
        public const string bJy = nameof(bJy);
        public const string bJz = nameof(bJz);
        public const string bjA = nameof(bjA);
        public const string bjB = nameof(bjB);
        public const string bjD = nameof(bjD);
        public const string bjE = nameof(bjE);
        public const string bjF = nameof(bjF);
        public const string bjG = nameof(bjG);
        public const string bja = nameof(bja);
        public const string bjb = nameof(bjb);
        public const string bjc = nameof(bjc);
        public const string bjd = nameof(bjd);
        public const string bje = nameof(bje);
        public const string bjf = nameof(bjf);
        public const string bjg = nameof(bjg);
    }
}
