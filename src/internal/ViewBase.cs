using System.Collections;
using System.Globalization;
using System.Linq;

// A view: one row (index) of a message.
public abstract class ViewBase<T> where T : MessageBase
{
    private T message;
    private int rowIndex;

    protected ViewBase()
    {
    }

    protected ViewBase(T message, int index)
    {
        Init(message, index);
    }

    internal void Init(T message, int index)
    {
        this.message = message;
        this.rowIndex = index;
    }

    public T GetMessage()
    {
        return message;
    }

    public int GetRowIndex()
    {
        return rowIndex;
    }

    public static string FormatValue(object value)
    {
        if (value == null)
        {
            return "null";
        }
        if (value is IEnumerable items && !(value is string))
        {
            return "[" + string.Join(", ", items.Cast<object>().Select(FormatValue)) + "]";
        }
        return string.Format(CultureInfo.InvariantCulture, "{0}", value);
    }
}
