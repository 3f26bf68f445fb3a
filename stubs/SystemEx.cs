// Stand-in for the maker's library WELNEVEL.SystemEx, which can't be had: only the members that
// NavisDb calls (coordinates, property change notification, ForEach, environment variables in
// paths and the resx translator).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Resources;
using System.Text.RegularExpressions;

namespace WELNEVEL.SystemEx
{
  /// <summary>
  /// A point in degrees: X longitude, Y latitude.
  /// </summary>
  public class Coordinate
  {
    private const double EARTH_RADIUS = 6371000.0;

    private readonly double _x;
    private readonly double _y;

    public Coordinate(double x, double y)
    {
      _x = x;
      _y = y;
    }

    /// <summary>
    /// Great-circle distance in metres (haversine).
    /// </summary>
    public double Distance(Coordinate other)
    {
      double dLat = ToRad(other._y - _y);
      double dLon = ToRad(other._x - _x);
      double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(ToRad(_y)) * Math.Cos(ToRad(other._y)) * Math.Pow(Math.Sin(dLon / 2), 2);
      return 2 * EARTH_RADIUS * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
    }

    /// <summary>
    /// Initial bearing towards other, in degrees from north, 0 to 360.
    /// </summary>
    public double Bearing(Coordinate other)
    {
      double lat1 = ToRad(_y), lat2 = ToRad(other._y), dLon = ToRad(other._x - _x);
      double y = Math.Sin(dLon) * Math.Cos(lat2);
      double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
      return (Math.Atan2(y, x) * 180.0 / Math.PI + 360.0) % 360.0;
    }

    private static double ToRad(double degrees)
    {
      return degrees * Math.PI / 180.0;
    }
  }

  public static class PropertyChangedEventHandlerExtensions
  {
    /// <summary>
    /// Raises the event for the property named by the expression, with the property's owner as sender.
    /// </summary>
    public static void Raise<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> property)
    {
      if (handler == null) return;
      var member = (MemberExpression)property.Body;
      var owner = member.Expression as ConstantExpression;
      object sender = owner != null ? owner.Value : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
      handler(sender, new PropertyChangedEventArgs(member.Member.Name));
    }
  }
}

namespace System.Linq
{
  public static class ForEachExtension
  {
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
      foreach (T item in source)
      {
        action(item);
      }
    }
  }
}

namespace WELNEVEL.SystemEx.Extension.StringExtensions
{
  public static class StringExtensions
  {
    /// <summary>
    /// Replaces each $(NAME) by that environment variable's value; '\' becomes the platform's separator.
    /// </summary>
    public static string EvaluateEnvironmentVariables(this string text)
    {
      string result = Regex.Replace(text, @"\$\((\w+)\)", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? string.Empty);
      return result.Replace('\\', Path.DirectorySeparatorChar);
    }
  }
}

namespace WELNEVEL.SystemEx.Localization
{
  public interface ITranslationProvider
  {
    string Translate(string resource, string key);
  }

  /// <summary>
  /// Reads texts from the resx compiled as resource.TypeName in the type's assembly.
  /// </summary>
  public class ResxTranslationProvider : ITranslationProvider
  {
    private readonly Type _resourceType;

    public ResxTranslationProvider(Type resourceType)
    {
      _resourceType = resourceType;
    }

    public string Translate(string resource, string key)
    {
      return new ResourceManager(resource + "." + _resourceType.Name, _resourceType.Assembly).GetString(key);
    }
  }

  public abstract class ATranslator<T> where T : ATranslator<T>, new()
  {
    public abstract string Resource { get; }

    public abstract ITranslationProvider Provider { get; }

    public static string Localise(string key)
    {
      T translator = new T();
      return translator.Provider.Translate(translator.Resource, key);
    }
  }
}
