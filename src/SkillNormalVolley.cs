using UnityEngine;

/// <summary>
/// Normal Volley skill behaves exactly like the Volley skill.
/// </summary>

public class SkillNormalVolley : SkillVolley { }
