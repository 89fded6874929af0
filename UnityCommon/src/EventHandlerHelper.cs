/*
 * A list that supports += and -= like an event, changing the list in place and returning the same
 * instance.
 */
using System.Collections.Generic;

public class EventHandlerHelper<T> : List<T> {

	public static EventHandlerHelper<T> operator +(EventHandlerHelper<T> list, T t) {
		list.Add(t);

		return list;
	}

	public static EventHandlerHelper<T> operator -(EventHandlerHelper<T> list, T t) {
		list.Remove(t);

		return list;
	}

}
