namespace MelreRo.FenneVex.Domain.Const
{
    /// <summary>
    /// ResultModel.Result 的取值
    /// </summary>
    public static class ResultCode
    {
        public const int Success = 1;
    }
}
