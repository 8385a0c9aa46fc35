using System;

namespace BLUE.Abstract.School
{
  /// <summary>
  /// Course Type
  /// </summary>
  public enum CourseType
  {
    /// <summary>
    /// Only Normal gives numeric grade text. Every other type shows S or U.
    /// </summary>
    None = 0,
    Normal = 1,
    S_U = 2
  }
}
