-- Ray: a table with the vectors position and direction. The runtime makes one with
-- Ray:New ( position, direction ) and reads both back from any ray a script hands it.
Ray = Class:new ()
Ray.__index = Ray

function Ray:New ( position, direction )
    return setmetatable ( { position = position, direction = direction }, Ray )
end

-- The distance along the ray to the plane, counted in direction's lengths, or nil when the ray
-- runs parallel to the plane or away from it.
function Ray:IntersectsPlane ( plane )
    local denominator = Vector3.Dot ( plane.normal, self.direction )
    if math.abs ( denominator ) < 1e-6 then
        return nil
    end
    local distance = -plane:DotCoordinate ( self.position ) / denominator
    if distance < 0 then
        return nil
    end
    return distance
end

-- The runtime's own tests: the distance (nil on a miss) and the hit's normal; the map's also gives
-- the hit block and the block beside it.
function Ray:IntersectsModelRenderer ( modelRenderer )
    return TX.RayIntersectsModelRenderer ( self, modelRenderer )
end

function Ray:IntersectsMapRenderer ( mapRenderer )
    return TX.RayIntersectsMapRenderer ( self, mapRenderer )
end

function Ray:IntersectsTextRenderer ( textRenderer )
    return TX.RayIntersectsTextRenderer ( self, textRenderer )
end
