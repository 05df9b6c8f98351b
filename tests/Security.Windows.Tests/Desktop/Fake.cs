using System.Reflection;

namespace Security.Windows.Tests.Desktop;

/// <summary>
/// An interface double: records each call and answers it with <see cref="Answer"/>.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public List<(string Method, object[] Args)> Calls { get; } = new();

    /// <summary>
    /// The default answer is null, which a value-type return cannot take, so such members need an
    /// answer of their own.
    /// </summary>
    public Func<MethodInfo, object[], object> Answer { get; set; } = (method, args) => null;

    public static (T Instance, Fake<T> Fake) Create(Func<MethodInfo, object[], object> answer = null)
    {
        var instance = DispatchProxy.Create<T, Fake<T>>();
        // The proxy is typed as T but is also this Fake<T>; the cast goes through object because T
        // and Fake<T> are unrelated types.
        var fake = (Fake<T>)(object)instance;
        if (answer != null)
        {
            fake.Answer = answer;
        }
        return (instance, fake);
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        // Only the method name is recorded, so overloads share one entry name; arguments are kept
        // as passed.
        Calls.Add((targetMethod.Name, args));
        return Answer(targetMethod, args);
    }
}
