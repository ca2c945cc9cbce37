/*
 * Keeps a food count against a maximum that each subclass supplies through GetMaximumCapacity.
 * Remaining room is always that maximum minus the stored food. AddFood throws when the container
 * is full or the amount exceeds the remaining room. RemoveFood returns false instead of throwing
 * when there is not enough food.
 */
using System;
using UnityEngine;

namespace Core.API
{
    public abstract class FoodContainer : IFoodContainer
    {
        private int food;
        public String name;

        public abstract int GetMaximumCapacity();
        
        public FoodContainer(String name)
        {
            this.name = name;
        }

        public bool IsFull()
        {
            // Uses >= rather than == so the container still reads as full if the subclass's
            // maximum falls below the stored amount.
            return this.food >= GetMaximumCapacity();
        }

        public bool IsEmpty()
        {
            return this.food == 0;
        }

        public void Clear()
        {
            this.food = 0;
        }

        public void AddFood(int quantity)
        {
            if (!IsFull())
            {
                // With a maximum of 3 and 1 stored, curCap is 2, so adding 2 succeeds and adding 3
                // throws.
                int curCap = GetCurrentCapacity();
                if (quantity <= curCap)
                {
                    this.food += quantity;
                    // A negative quantity always passes the capacity check and subtracts food;
                    // this clamp stops the count going below zero.
                    if (this.food < 0)
                    {
                        this.food = 0;
                    }
                }
                else
                {
                    throw new Exception("Can't add this much food");
                }
            }
            else
            {
                throw new Exception("Container is full");
            }
        }

        public int GetFood()
        {
            return this.food;
        }

        public int GetCurrentCapacity()
        {
            return GetMaximumCapacity() - this.food;
        }

        public bool RemoveFood(int quantity)
        {
            // Removal is all-or-nothing: asking for 3 with 2 stored leaves the food unchanged and
            // returns false.
            if (this.food >= quantity)
            {
                this.food -= quantity;
                return true;
            }

            return false;
        }

        public String GetName()
        {
            return this.name;
        }
    }
}
