using System.Collections.Generic;

namespace MelreRo.FenneVex.Domain.Model
{
    /// <summary>
    /// 一页订单
    /// </summary>
    public class OrderInfo
    {
        public List<OrderItem> List { get; set; }
        public int Count { get; set; }
        public int CountPage { get; set; }
    }

    /// <summary>
    /// 分页参数
    /// </summary>
    public class Page
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>
    /// 服务端应答；Status 为 1 表示成功，Data 为 JSON 文本
    /// </summary>
    public class ResponseModel
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// 服务调用结果
    /// </summary>
    public class ResultModel<T>
    {
        public int Result { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
