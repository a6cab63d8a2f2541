/*
 * Draws a non-negative integer as digit sprites, with Digits[i] showing the 10^i place and Glyphs
 * indexed by digit value. Start records each digit's resting y and shows 0. SetValue picks the
 * sprites, hides unused places and sets punchdown to 1, and Update then bobs the two lowest places
 * along the curves while punchdown decays toward 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class Counter : MonoBehaviour
{
		public GameObject [] Digits;
		public Sprite [] Glyphs;
		
		private float [] offset;
		
		public AnimationCurve curve1;
		public AnimationCurve curve2;
		
		
		public bool zero;
		
		private float punchdown;
		
		public void SetValue (int value)
		{
				int [] digits = new int [Digits.Length];
				
				for (int i = 0; i < Digits.Length; i ++) {
						// Integer division and then modulo pick out one place: for 305 and i = 1,
						// 305 / 10 = 30, and 30 % 10 = 0.
						digits [i] = (value / Mathf.FloorToInt (Mathf.Pow (10f, i))) % 10;
				}
				
				bool show = false;
		
				if (zero) {
						
						var sig_digit = 0;
						
						for (var i = digits.Length-1; i >= 0; i-- ) {
								if (digits[i] != 0) {
										sig_digit = i;
										break;
								}
						}
						
						
						for (var i  = Digits.Length-1; i >= 0; i--) {
								// The digits shift toward the high-index slots. With three slots
								// and 42, the offset is 1, so slot 2 shows 4, slot 1 shows 2 and
								// slot 0 is hidden.
								int offset = Digits.Length-1-sig_digit;
								if (i >= offset) {
										Digits [i].GetComponent<Image> ().enabled = true;
										Digits [i].GetComponent<Image> ().sprite = Glyphs [digits [i-offset]];
								} else {
										Digits [i].GetComponent<Image> ().enabled = false;
								}		
								punchdown = 1f;
						}
						
				} else {
				
						for (int i = Digits.Length-1; i >= 0; i--) {
				
								// Leading zero places stay hidden until the first non-zero digit.
								// Slot 0 is always shown, so the value 0 still draws one glyph.
								if (digits[i] != 0 || show || zero || i == 0) {
										
										show = true;
										
										Digits [i].GetComponent<Image> ().enabled = true;
										Digits [i].GetComponent<Image> ().sprite = Glyphs [digits [i]];
								} else {
										Digits [i].GetComponent<Image> ().enabled = false;
								}
								punchdown = 1f;
						}
				}
				
				
		}
		
		// Use this for initialization
		void Start ()
		{
				offset = new float [Digits.Length];
				for (int i = 0; i < Digits.Length; i ++) {
						offset [i] = (Digits [i].transform as RectTransform).anchoredPosition.y;
				}
				
				SetValue (0);
		}
	
		// Update is called once per frame
		void Update ()
		{	
				for (var i = 0; i < 2; i ++) {
						RectTransform trans = (Digits [i].transform as RectTransform);
									
				
					
						Vector2 pos = trans.anchoredPosition;
						
						pos.y = offset [i] + (1 - (i == 0 ? curve2 : curve1).Evaluate (1 - punchdown)) * 3;
						
						trans.anchoredPosition = pos;
						
						punchdown = Mathf.Clamp01 (punchdown - Player.DeltaTime*2f);
				}
		}
}
