/*
 * Declares delegate signatures for events that pass the raising object as sender. Most also pass
 * one typed value: a primitive, a string, an object, a Unity vector, a collision or a collider.
 * ActionEventHandler instead carries an object array, and SenderEventHandler carries only the
 * sender.
 */
using System;
using UnityEngine;

namespace AdvancedInspector
{
	public delegate void SenderEventHandler(object sender);
	public delegate void IntEventHandler(object sender, Int32 value);
	public delegate void FloatEventHandler(object sender, Single value);
	public delegate void StringEventHandler(object sender, String value);
	public delegate void ObjectEventHandler(object sender, object value);
	public delegate void ActionEventHandler(object sender, object[] args);
	public delegate void BoolEventHandler(object sender, bool value);
	public delegate void Vector2EventHandler(object sender, Vector2 value);
	public delegate void Vector3EventHandler(object sender, Vector3 value);
	public delegate void Vector4EventHandler(object sender, Vector4 value);
	public delegate void CollisionEventHandler(object sender, Collision value);
	public delegate void ColliderEventHandler(object sender, Collider value);
}
