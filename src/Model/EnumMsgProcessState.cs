/*
 * Declares two values, msgProcessBegin and msgHeaderFound, numbered 0 and 1.
 */
namespace CS.Model
{
    /// <summary>
    /// 串口消息处理状态
    /// </summary>
    public enum EnumMsgProcessState
    {
        msgProcessBegin,
        msgHeaderFound
    }
}
