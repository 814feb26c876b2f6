/*
 * Keeps a stack of snapshot layers, each mapping an Originator to its Memento, so state can be
 * undone one layer at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Caretaker : MonoBehaviour
{
	Stack<Dictionary<Originator, Memento>> _mementosStack;
	
	void Start()
	{
		_mementosStack = new Stack<Dictionary<Originator, Memento>>();
	}
	
	public void AddMemento(Originator originator, Memento memento)
	{
		_mementosStack.Peek().Add(originator, memento);
	}
	
	public void SaveMementos()
	{
		// An empty layer is pushed first, because listeners fill it through AddMemento, which
		// always writes to the top layer.
		_mementosStack.Push(new Dictionary<Originator, Memento>());
		
		Messenger.Broadcast<Caretaker>("SaveToMemento", this);
	}
	
	public void RestoreMementos()
	{
		Dictionary<Originator, Memento> mementos = _mementosStack.Pop();
		
		foreach(KeyValuePair<Originator, Memento> entry in mementos)
		{
			entry.Key.RestoreFromMemento(entry.Value);
		}
	}

	public Dictionary<Originator, Memento> GetLastMemento()
	{
		// This pops as well, so reading the last layer also removes it.
		return _mementosStack.Pop ();
	}
	
	public bool IsThereSomethingToUndo()
	{
		return _mementosStack != null && _mementosStack.Count > 0;
	}
}
