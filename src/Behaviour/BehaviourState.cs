/*
 * An enemy's behaviour is a graph of BehaviourState assets driven through IHaveBehaviour.
 * UpdateState first runs the state's actions on the owner in list order. It then evaluates every
 * transition and passes the state its decision picked to TransitionToState. The states hold only
 * their action and transition lists; targets and movement stay in the owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Behaviour
{
    /// <summary>
    /// What the enemy state machine calls on its owner.
    /// </summary>
    public interface IHaveBehaviour
    {
        void SelectTarget();
        void Move();
        void Stop();
        void Attack();
        bool CanMove();
        bool CanAttack();
        void TransitionToState(BehaviourState _nextState);
    }

    public enum BehaviourAction
    {
        SelectTarget,
        Move,
        Stop,
        Attack
    }

    public enum BehaviourDecision
    {
        CanMove,
        CanAttack
    }

    [Serializable]
    public class BehaviourTransition
    {
        /// <summary>
        /// Only CanMove selects the owner's CanMove check; any other value reads CanAttack.
        /// </summary>
        [field: SerializeField] public BehaviourDecision Decision { get; private set; }
        [field: SerializeField] public BehaviourState TrueState { get; private set; }
        [field: SerializeField] public BehaviourState FalseState { get; private set; }
    }

    /// <summary>
    /// One state of the enemy state machine: each frame it runs its actions, then each transition
    /// hands the owner the state its decision chose. The owner's remainState means "stay".
    /// </summary>
    [CreateAssetMenu(fileName = "BehaviourState", menuName = "ScriptableObjects/BehaviourState")]
    public class BehaviourState : ScriptableObject
    {
        [SerializeField] private List<BehaviourAction> actions = new List<BehaviourAction>();
        [SerializeField] private List<BehaviourTransition> transitions = new List<BehaviourTransition>();

        public void UpdateState(IHaveBehaviour _owner)
        {
            // Actions run in the order they appear in the list, so SelectTarget placed first runs
            // before Move or Attack in the same update.
            foreach (var action in actions)
            {
                switch (action)
                {
                    case BehaviourAction.SelectTarget: _owner.SelectTarget(); break;
                    case BehaviourAction.Move: _owner.Move(); break;
                    case BehaviourAction.Stop: _owner.Stop(); break;
                    case BehaviourAction.Attack: _owner.Attack(); break;
                }
            }

            foreach (var transition in transitions)
            {
                var decision = transition.Decision == BehaviourDecision.CanMove ? _owner.CanMove() : _owner.CanAttack();
                // With several transitions, each makes its own TransitionToState call in list
                // order within one update.
                _owner.TransitionToState(decision ? transition.TrueState : transition.FalseState);
            }
        }
    }
}
