/*
 * Holds one settable value of type T, which stays default(T) until assigned.
 */
namespace Cybevia.Framework.TCP.TEF.Data;

public class TefResponse<T>
{
    public T Value { get; set; }
}
