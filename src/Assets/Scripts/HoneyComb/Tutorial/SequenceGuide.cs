/*
 * Maps each GuideExpression to a Sprite. Unity cannot serialize a Dictionary, so the class mirrors
 * it into two parallel serialized lists. OnBeforeSerialize copies every pair into the key and
 * value lists, and OnAfterDeserialize rebuilds the dictionary from them by index. OnEnable fills
 * one null entry per enum value only when no dictionary exists yet. The getter and setter add a
 * missing key with a null sprite before reading or writing it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvoSequence
{
	public class SequenceGuide : ScriptableObject, ISerializationCallbackReceiver
	{
		[SerializeField]
		private List<GuideExpression> _expressionKeys;

		[SerializeField]
		private List<Sprite> _expressionValues;

		/// <summary>
		/// Runtime lookup rebuilt from the two lists; the lists are only the serialized form of
		/// this dictionary.
		/// </summary>
		private Dictionary<GuideExpression, Sprite> _expressions;

		private void OnEnable()
		{
			// Initialize expressions dictionary;
			if (_expressions == null)
			{
				_expressions = new Dictionary<GuideExpression, Sprite>();

				foreach(var type in System.Enum.GetValues(typeof(GuideExpression)))
				{
					_expressions.Add((GuideExpression)type, null);
				}
			}
		}

		public Sprite GetGuideExpressionSprite(GuideExpression expression)
		{
			// Adding the key first means an expression added to the enum after the asset was saved
			// reads as null instead of throwing.
			if (!_expressions.ContainsKey(expression))
			{
				_expressions.Add(expression, null);
			}
			return _expressions[expression];
		}
		
		public void SetGuideExpressionSprite(GuideExpression expression, Sprite sprite)
		{
			if (!_expressions.ContainsKey(expression))
			{
				_expressions.Add(expression, null);
			}
			_expressions[expression] = sprite;
		}

		public void OnBeforeSerialize()
		{
			// Prepare for serialization
			if (_expressionKeys != null)
			{
				_expressionKeys.Clear();
				_expressionValues.Clear();
			}
			else
			{
				_expressionKeys = new List<GuideExpression>();
				_expressionValues = new List<Sprite>();
			}
			
			// Serialize all of the sprites in all of the expressions
			foreach(var keyValuePair in _expressions)
			{
				_expressionKeys.Add(keyValuePair.Key);
				_expressionValues.Add(keyValuePair.Value);
			}
		}

		public void OnAfterDeserialize()
		{
			// Rebuild the dictionary
			_expressions = new Dictionary<GuideExpression, Sprite>();
			// Keys and values are paired by index, so both lists must hold the same number of
			// entries, and a repeated key makes Dictionary.Add throw.
			for (int i = 0; i < _expressionKeys.Count; i++)
			{
				_expressions.Add(_expressionKeys[i], _expressionValues[i]);
			}
		}
	}
}
