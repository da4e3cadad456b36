using System;

/// <summary>
/// A cached result of a purchase check, kept in Database.ValidationCache.
/// </summary>
[Serializable]
public class CachedValidation
{
}
