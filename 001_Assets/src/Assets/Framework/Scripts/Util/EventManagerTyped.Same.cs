namespace IxnoLio.Utils
{
  public partial class EventManagerTyped
  {
    public partial class Handler0
    {
      public override bool Same(IHandler other)
      {
        var h = other as Handler0;
        return h != null && h.eventName == eventName && h._callback == _callback;
      }
    }

    public partial class Handler1<T1>
    {
      public override bool Same(IHandler other)
      {
        var h = other as Handler1<T1>;
        return h != null && h.eventName == eventName && h._callback == _callback;
      }
    }

    public partial class Handler2<T1, T2>
    {
      public override bool Same(IHandler other)
      {
        var h = other as Handler2<T1, T2>;
        return h != null && h.eventName == eventName && h._callback == _callback;
      }
    }

    public partial class Handler3<T1, T2, T3>
    {
      public override bool Same(IHandler other)
      {
        var h = other as Handler3<T1, T2, T3>;
        return h != null && h.eventName == eventName && h._callback == _callback;
      }
    }
  }
}
