/*
 * An entity is a name plus at most one component for each type, keyed by the type argument given
 * when the component is attached. Components are looked up by that same type, with null returned
 * when absent.
 */
using System;
using System.Collections.Generic;

namespace battle.EntityEngine
{
    public sealed class Entity
    {
        public string name;
        public Dictionary<Type, IComponent> components;

        public Entity(string name = "")
        {
            this.name = name;
            components = new Dictionary<Type, IComponent>();
        }

        public void AttachComponent<T>(T component) where T : IComponent
        {
            component.SetEntity(this);
            // The key is the compile-time T, not the runtime type. Attaching a ComponentTeam
            // through a variable typed as IComponent stores it under IComponent. A second
            // component of the same T makes Dictionary.Add throw an ArgumentException after
            // SetEntity has already run.
            components.Add(typeof(T ), component);            
        }

        public void DetachComponent<T>() where T : IComponent
        {
            // Removing a type that is not present does nothing.
            components.Remove(typeof(T));
        }

        public T GetComponent<T>() where T : IComponent
        {
            IComponent component = null;
            components.TryGetValue(typeof(T), out component);
            // When the type is absent, component stays null, and for the class components here the
            // result is null.
            return (T)component;
        }

        /// <summary>
        /// The same lookup by a type given at run time; callers cast the result.
        /// </summary>
        public IComponent GetComponent(Type type)
        {
            IComponent component = null;
            components.TryGetValue(type, out component);
            return component;
        }
    }
}
