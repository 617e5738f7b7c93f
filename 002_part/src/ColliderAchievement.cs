/// <summary>
/// Abstract base for achievements: it keeps an identifier fixed at construction and leaves it to
/// subclasses to check whether the condition holds.
/// </summary>
public abstract class ColliderAchievement {
	
	#region members
	string m_achievementId;
	#endregion members
	
	#region abstract
	
	public abstract bool IsConditionMet();
    
	#endregion
	
	public ColliderAchievement (string AchievementId)
	{
		m_achievementId = AchievementId;
	}
	
	#region accessors
	public string AchievementId
	{
		get {
			return m_achievementId;
		}
    }
    
	#endregion
}
