// Stand-in for the RVO2 crowd simulator (namespace RVO): agents on the ground plane go at their preferred velocity, capped at their top speed, and are pushed apart by their radius; the simulator takes one step of its time step in each frame in which it is used (the per-frame doStep of the plug-in), so a preferred velocity is a distance per time step.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RVO
{
    public struct Vector2
    {
        readonly float mX, mY;

        public Vector2(float x, float y)
        {
            mX = x;
            mY = y;
        }

        public float x() { return mX; }
        public float y() { return mY; }
    }

    public class Simulator
    {
        class Agent
        {
            public float x, y, prefX, prefY, radius, maxSpeed;
        }

        static Simulator sInstance;

        public static Simulator Instance { get { return sInstance ?? (sInstance = new Simulator()); } }

        public static void Create() { sInstance = new Simulator(); }

        readonly List<Agent> mAgents = new List<Agent>();
        Agent mDefault;
        float mTimeStep;
        int mNumWorkers;
        float mTime;

        Simulator() { Clear(); }

        public void Clear()
        {
            mAgents.Clear();
            mDefault = null;
            mTimeStep = 0.1f;
            mNumWorkers = 0;
            mTime = -1f;
        }

        public void SetNumWorkers(int numWorkers) { mNumWorkers = numWorkers; }

        public void setTimeStep(float timeStep) { Advance(); mTimeStep = timeStep; }

        public void setAgentDefaults(float neighborDist, int maxNeighbors, float timeHorizon, float timeHorizonObst, float radius, float maxSpeed, Vector2 velocity)
        {
            mDefault = new Agent { radius = radius, maxSpeed = maxSpeed };
        }

        // -1 until setAgentDefaults has been called.
        public int addAgent(Vector2 position)
        {
            if (mDefault == null)
                return -1;
            Advance();
            mAgents.Add(new Agent { x = position.x(), y = position.y(), radius = mDefault.radius, maxSpeed = mDefault.maxSpeed });
            return mAgents.Count - 1;
        }

        public Vector2 getAgentPosition(int agentNo)
        {
            Advance();
            Agent a = mAgents[agentNo];
            return new Vector2(a.x, a.y);
        }

        public void setAgentPosition(int agentNo, Vector2 position)
        {
            Advance();
            mAgents[agentNo].x = position.x();
            mAgents[agentNo].y = position.y();
        }

        public void setAgentPrefVelocity(int agentNo, Vector2 prefVelocity)
        {
            Advance();
            mAgents[agentNo].prefX = prefVelocity.x();
            mAgents[agentNo].prefY = prefVelocity.y();
        }

        public void setAgentRadius(int agentNo, float radius)
        {
            Advance();
            mAgents[agentNo].radius = radius;
        }

        public void setAgentTopSpeed(int agentNo, float maxSpeed)
        {
            Advance();
            mAgents[agentNo].maxSpeed = maxSpeed;
        }

        void Advance()
        {
            float now = Time.time;
            if (mTime < 0f || now < mTime)
            {
                mTime = now;
                return;
            }
            if (now == mTime)
                return;
            mTime = now;
            Step(mTimeStep);
        }

        void Step(float dt)
        {
            foreach (Agent a in mAgents)
            {
                float vx = a.prefX, vy = a.prefY;
                float speed = (float)Math.Sqrt(vx * vx + vy * vy);
                if (speed > a.maxSpeed)
                {
                    float k = speed > 0f ? Math.Max(a.maxSpeed, 0f) / speed : 0f;
                    vx *= k;
                    vy *= k;
                }
                a.x += vx * dt;
                a.y += vy * dt;
            }
            // Overlapping agents are pushed apart; an agent that cannot move (top speed 0) stays put.
            for (int i = 0; i < mAgents.Count; i++)
            {
                for (int j = i + 1; j < mAgents.Count; j++)
                {
                    Agent a = mAgents[i], b = mAgents[j];
                    float minDist = a.radius + b.radius;
                    float dx = b.x - a.x, dy = b.y - a.y;
                    float distSq = dx * dx + dy * dy;
                    if (minDist <= 0f || distSq >= minDist * minDist)
                        continue;
                    bool aMoves = a.maxSpeed > 0f, bMoves = b.maxSpeed > 0f;
                    if (!aMoves && !bMoves)
                        continue;
                    float dist = (float)Math.Sqrt(distSq);
                    if (dist < 1e-5f)
                    {
                        dx = 1f;
                        dy = 0f;
                        dist = 1f;
                        distSq = 0f;
                    }
                    float overlap = minDist - (float)Math.Sqrt(distSq);
                    float nx = dx / dist, ny = dy / dist;
                    float shareA = aMoves && bMoves ? 0.5f : (aMoves ? 1f : 0f);
                    float shareB = 1f - shareA;
                    a.x -= nx * overlap * shareA;
                    a.y -= ny * overlap * shareA;
                    b.x += nx * overlap * shareB;
                    b.y += ny * overlap * shareB;
                }
            }
        }
    }
}
