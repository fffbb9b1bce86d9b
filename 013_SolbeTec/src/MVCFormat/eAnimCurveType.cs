namespace SolbeTec.MVCFormat
{
    public enum eAnimCurveType
    {
        Linear,
        CentripetalCatmullRom
    }
}
