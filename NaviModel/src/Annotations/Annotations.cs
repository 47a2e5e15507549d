using System;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace NaviModel.Annotations
{
  /// <summary>
  /// ASP.NET attribute. Indicates that a marked class should be registered as control from code declaration.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspChildControlTypeAttribute : Attribute
  {
    /// <summary>
    /// The tag name and control type are stored exactly as given; nothing here checks them against
    /// null despite the NotNull marks.
    /// </summary>
    public AspChildControlTypeAttribute([NotNull] String tagName, [NotNull] Type controlType)
    {
      TagName = tagName;
      ControlType = controlType;
    }
    /// <summary>
    /// The setter is private, so the tag name is fixed once the attribute is constructed.
    /// </summary>
    [NotNull]
    public String TagName { get; private set; }
    [NotNull]
    public Type ControlType { get; private set; }
  }

  /// <summary>
  /// ASP.NET attribute. Indicates that a marked method is a data-binding method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
  public sealed class AspDataFieldAttribute : Attribute
  {
    /// <summary>
    /// This is a pure marker attribute. It has no state, and its presence on a method or property
    /// is the whole signal.
    /// </summary>
    public AspDataFieldAttribute()
    {
    }

  }

  /// <summary>
  /// ASP.NET attribute. Indicates that a marked method is a data-binding method.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
  public sealed class AspDataFieldsAttribute : Attribute
  {
    /// <summary>
    /// This is a marker with no state, allowed on methods and properties like
    /// AspDataFieldAttribute.
    /// </summary>
    public AspDataFieldsAttribute()
    {
    }
  }

  /// <summary>
  /// ASP.NET attribute. Indicates that a property value must be set from an ASP.NET method. 
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspMethodPropertyAttribute : Attribute
  {
    /// <summary>
    /// This is a marker with no state. It may only be applied to properties.
    /// </summary>
    public AspMethodPropertyAttribute()
    {
    }

  }

  /// <summary>
  /// ASP.NET attribute. Specifies a global attribute (e.g. an attribute without @).
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : Attribute
  {
    /// <summary>
    /// The attribute name is kept as passed. AllowMultiple lets one class list several required
    /// attributes.
    /// </summary>
    public AspRequiredAttributeAttribute([NotNull] String attribute)
    {
      Attribute = attribute;
    }
    [NotNull]
    public String Attribute { get; private set; }
  }

  /// <summary>
  /// ASP.NET attribute. Indicates that a property represents System.Type value.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : Attribute
  {
    /// <summary>
    /// The private setter means the flag can only come from the constructor argument.
    /// </summary>
    public Boolean CreateConstructorReferences { get; private set; }

    public AspTypePropertyAttribute(Boolean createConstructorReferences)
    {
      CreateConstructorReferences = createConstructorReferences;
    }
  }  

  /// <summary>
  /// AllowMultiple is set, so an assembly can declare any number of injections, one per attribute
  /// instance.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : Attribute
  {
    /// <summary>
    /// The type is held as a string rather than a System.Type, so it is never resolved here.
    /// </summary>
    public RazorInjectionAttribute([NotNull] String type, [NotNull] String fieldName)
    {
      Type = type;
      FieldName = fieldName;
    }
    [NotNull]
    public String Type { get; private set; }
    [NotNull]
    public String FieldName { get; private set; }
  }
  
  /// <summary>
  /// This is assembly-level and repeatable, so each directive is a separate attribute instance.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorDirectiveAttribute : Attribute
  {
    public RazorDirectiveAttribute([NotNull] String directive)
    {
      Directive = directive;
    }
    [NotNull]
    public String Directive { get; private set; }
  }

  /// <summary>
  /// Razor attribute. Indicates which type should be used as the base type of a Razor template.
  /// </summary>
  /// <example><code>
  /// [assembly: RazorPageBaseType (@typeof(MyWebPage&lt;&gt;))]
  /// </code></example>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorPageBaseTypeAttribute : Attribute
  {
    /// <summary>
    /// With this overload PageName stays null, which is why that property is marked CanBeNull.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] String baseType)
    {
      BaseType = baseType;
    }
    /// <summary>
    /// This overload binds the base type to one named page; PageName may still be passed as null.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] String baseType, String pageName)
    {
      BaseType = baseType;
      PageName = pageName;
    }
    [NotNull]
    public String BaseType { get; private set; }
    /// <summary>
    /// The name of the cshtml page.
    /// </summary>
    [CanBeNull]
    public String PageName { get; private set; }
  }
  
  /// <summary>
  /// Razor attribute. Indicates that the marked method is a common helper and can be used both
  /// in its declaring type and in descendant templates regardless the base type.
  /// </summary>
  /// <example><code>
  /// [RazorHelperCommon]
  /// public void Foo(string str) { }
  /// </code></example>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorHelperCommonAttribute : Attribute
  {
    /// <summary>
    /// This is a marker with no state, valid on methods only.
    /// </summary>
    public RazorHelperCommonAttribute()
    {
    }
    
  }

  /// <summary>
  /// Razor attribute. Indicates that a property contains any content in a string form.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : Attribute
  {
    /// <summary>
    /// This is a marker with no state, valid on properties only.
    /// </summary>
    public RazorLayoutAttribute()
    {
    }
  }

  /// <summary>
  /// Razor attribute. Identifies a method that is used for writing plain text tokens to the output.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteLiteralMethodAttribute : Attribute
  {
    /// <summary>
    /// This is a marker with no state, valid on methods only.
    /// </summary>
    public RazorWriteLiteralMethodAttribute()
    {
    }
  }

  /// <summary>
  /// Identifies a method that is used for writing general tokens (and context switches) to the output.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : Attribute
  {
    /// <summary>
    /// This is a marker with no state, valid on methods only.
    /// </summary>
    public RazorWriteMethodAttribute()
    {
    }
  }

  /// <summary>
  /// Identifies that the target parameter of a Write method is the param() value rather than the literal.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute
  {
    /// <summary>
    /// This is a marker with no state, valid on parameters only.
    /// </summary>
    public RazorWriteMethodParameterAttribute()
    {
    }
  }
  
}
