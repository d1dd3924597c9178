/*
 * Annotation types in the JetBrains style that code analysis tools read. In these files only
 * NotifyPropertyChangedInvocator is used, on the view model's OnPropertyChanged and
 * OnCheckedModelChanged, which lets the analyzer check the property names passed to them.
 */
using System;

namespace AICameraClient.Properties
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// C# lets Default refer to Itself before Itself is declared; its value is 1.
        /// </summary>
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// Itself plus Members, which is 3.
        /// </summary>
        WithMembers = Itself | Members
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combines 1, 2 and 4 into 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 0x2,
        InstantiatedWithFixedConstructorSignature = 0x4,
        InstantiatedNoFixedConstructorSignature = 0x8
    }

    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0x0,
        Read = 0x1,
        ModifyExistingContent = 0x2,
        /// <summary>
        /// 6 sets bit 2, shared with ModifyExistingContent, plus bit 4.
        /// </summary>
        UpdatedContent = 0x6
    }

    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
