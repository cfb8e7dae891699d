using System;

///<summary>
///Adds powerful monadic and functional patterns to objects that makes guarding against unexpected input much simpler.
///Also, implementing LINQ extensions for all classes eliminates almost all need to explicit null checks.
///</summary>
///<example>
/// var maybeSomething = 1.As&lt;string&gt;()                   //after this call maybe is null
/// var maybeSomething = 
///                     (new Something())
///                     .With(x =&gt; x.Method1())          //maybeSomething is null if Method1() returns null
///                     .With(x =&gt; x.Method2())          //any method doesn't execute if maybeSomething is null
///                     .With(x =&gt; x.ToString())         //so the chain is safe and the chain doesn't execute if Something or Method1() is null
///                     .If(x =&gt; x.Length == 12);        //...
/// var myLength = maybeSomething.With(x =&gt; x.Length) ?? 0;
///</example>
public static class Maybe
{
    /// <summary>
    /// Evaluates the function on the input. If the input is null, the result is null.
    /// </summary>
    public static TResult With<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator)
        where TInput : class
        where TResult : class
    {
        // The evaluator runs only for a non-null input, and a null result from it also ends the
        // chain.
        return (o == null) ? null : evaluator(o);
    }

    /// <summary>
    /// Evaluates the function on the input. If the input is null, the failure value is returned instead.
    /// </summary>
    public static TResult Return<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator, TResult failureValue)
        where TInput : class
    {
        // Unlike With, TResult may be a value type, so this ends a chain with a default such as 0.
        return (o == null) ? failureValue : evaluator(o);
    }

    /// <summary>
    /// Cast the input as TResult. If the input is not of type TResult, the result will be null.
    /// </summary>
    public static TResult As<TResult>(this object _o)
        where TResult : class
    {
        return _o as TResult;
    }

    /// <summary>
    /// Keeps the input when the predicate holds and yields null otherwise, so later With calls are
    /// skipped.
    /// </summary>
    public static TInput If<TInput>(this TInput o, Func<TInput, bool> evaluator)
        where TInput : class
    {
        return (o == null) ? null : evaluator(o) ? o : null;
    }

    /// <summary>
    /// Inverse of If: the input is kept only when the predicate is false.
    /// </summary>
    public static TInput Unless<TInput>(this TInput o, Func<TInput, bool> evaluator)
       where TInput : class
    {
        return (o == null) ? null : !evaluator(o) ? o : null;
    }

    /// <summary>
    /// Runs a side effect and passes the same reference on, so it can sit in the middle of a chain.
    /// </summary>
    public static TInput Do<TInput>(this TInput o, Action<TInput> action)
       where TInput : class
    {
        if (o == null)
            return null;
        action(o);
        return o;
    }
}
