/*
 * In LateUpdate, pushes the public Color to the attached text, button or sprite component whenever
 * the value has changed, so animations that drive Color are applied. Only the first component
 * found is updated, checked in the order SpriteText, UIButton, AutoSprite, PackedSprite.
 */
using UnityEngine;

public class EZGuiColorAnimationHelper : MonoBehaviour
{
	public Color Color = Color.white;
	
	private SpriteText m_Text;
	private AutoSprite m_Sprite;
	private PackedSprite m_PackedSprite;
	private UIButton m_Button;
	/// <summary>
	/// Starts as default(Color) (all zeros), so the first LateUpdate applies the initial Color.
	/// </summary>
	private Color m_PrevColor;
	
	private void Awake()
	{
		m_Text = transform.GetComponent<SpriteText>();
		m_Sprite = transform.GetComponent<AutoSprite>();
		m_PackedSprite = transform.GetComponent<PackedSprite>();
		m_Button = transform.GetComponent<UIButton>();
	}
	
	private void Start()
	{
	}
	
	private void StartMe()
	{
		enabled = true;
	}
	
	private void StopMe()
	{
		enabled = false;
	}
	
	public void LateUpdate()
	{
		if( Color != m_PrevColor )
		{
			m_PrevColor = Color;

			if( m_Text != null )
			{
				m_Text.Color = Color;				
			}
			else if( m_Button != null )
			{
				m_Button.SetColor( Color );
			}
			else if( m_Sprite != null )
			{
				m_Sprite.SetColor( Color );
			}
			else if( m_PackedSprite )
			{
				m_PackedSprite.SetColor( Color );
			}
		}
	}
	
	public void SetColors()
	{
	}
}
